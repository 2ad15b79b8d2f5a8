/*
 * Keeps values ordered by a comparable key in a binary min-heap stored as two parallel lists, keys
 * and items, where the children of position i sit at 2i+1 and 2i+2 and the smallest key is at
 * index 0. Insert appends at the end and moves the new entry up. RemoveRoot takes index 0, then
 * moves the former last entry down from the root. An optional hash set mirrors the stored items so
 * Contains can answer without scanning, and Insert, RemoveRoot and Clear keep that set in step.
 */
using System;
using System.Collections.Generic;

namespace BrireTix.Fluvio.BroadPhase
{
    /// <summary>
    /// Binary heap implementation.
    /// </summary>
    internal class BinaryHeap<TKey, TValue> : IEnumerable<TValue> where TKey : IComparable<TKey>
    {
        /// <summary>
        /// Index i of mKeys always pairs with index i of mItems; every method moves both together.
        /// </summary>
        private List<TKey> mKeys;
        private List<TValue> mItems;

        /// <summary>
        /// Created only when a hash set is requested and null otherwise; every use is guarded by
        /// mUseHashSet.
        /// </summary>
        private HashSet<TValue> mHash;
        private bool mUseHashSet;

        /// <summary>
        /// Leaves the hash set off. The capacity given here is the hard limit Insert checks, not
        /// just a starting size.
        /// </summary>
        public BinaryHeap(int capacity)
        {
            mKeys = new List<TKey>(capacity);
            mItems = new List<TValue>(capacity);
        }

        /// <summary>
        /// These pass a capacity of 1, so a second Insert throws unless Capacity is raised first.
        /// </summary>
        public BinaryHeap(bool useHashSet) : this(1, useHashSet) {}
        public BinaryHeap(IEqualityComparer<TValue> comparer) : this(1, comparer) {}

        public BinaryHeap(int capacity, bool useHashSet) : this(capacity) {
            mUseHashSet = useHashSet;
            if(mUseHashSet) {
                mHash = new HashSet<TValue>();
            }
        }
        /// <summary>
        /// Always turns the hash set on, using the given comparer to match items for Contains and
        /// removal.
        /// </summary>
        public BinaryHeap(int capacity, IEqualityComparer<TValue> comparer) : this(capacity) {
            mUseHashSet = true;
            mHash = new HashSet<TValue>(comparer);
        }
        
        /// <summary>
        /// Yields items in storage order, which is heap order, not sorted by key.
        /// </summary>
        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator() {
            foreach(TValue v in mItems) {
                yield return v;
            }
        }
        
        public int Capacity {
            get { return mKeys.Capacity; }
            // Both lists are resized together so they share one capacity; a value below Count
            // makes List<T> throw.
            set {
                if(mKeys.Capacity != value) {
                    mKeys.Capacity = value;
                    mItems.Capacity = value;
                }
            }
        }

        public int Count
        {
            get { return mItems.Count; }
        }

        public void Clear()
        {
            mKeys.Clear();
            mItems.Clear();
            if(mUseHashSet) {
                mHash.Clear();
            }
        }

        public void TrimExcess()
        {
            mKeys.TrimExcess();
            mItems.TrimExcess();
            if(mUseHashSet) {
                mHash.TrimExcess();
            }
        }

        /// <summary>
        /// Insert a node.
        /// </summary>
        /// <param name="key">The node's key to insert into the tree.</param>
        /// <param name="newItem">The node's Item</param>
        public void Insert(TKey key, TValue newItem)
        {
            // Insert never raises Capacity, so a full heap throws instead of growing.
            if (this.Count == this.Capacity)
                throw new InvalidOperationException("BinaryHeap: Capacity is full");
            int i = this.Count;
            mKeys.Add(key);
            mItems.Add(newItem);
            if(mUseHashSet) {
                mHash.Add(newItem);
            }

            // Parents move down one level until the parent's key is not larger; an equal key stops
            // the climb. Example: keys [1,3,2] and new key 0 start at i = 3; parent 1 holds 3,
            // which moves to 3, then parent 0 holds 1, which moves to 1, and key 0 lands at 0,
            // giving [0,1,2,3].
            while (i > 0 && mKeys[(i - 1) / 2].CompareTo(key) > 0)
            {
                mKeys[i] = mKeys[(i - 1) / 2];
                mItems[i] = mItems[(i - 1) / 2];
                            
                i = (i - 1) / 2;
            }
            mKeys[i] = key;
            mItems[i] = newItem;
        }
        /// <summary>
        /// Returns but does not remove the root of this tree.
        /// </summary>
        public TValue Peek()
        {
            if (mItems.Count == 0)
                throw new InvalidOperationException("The heap is empty.");
            return mItems[0];
        }

        /// <summary>
        /// Returns the key at the root, which is the smallest key stored.
        /// </summary>
        public TKey MaxPriority() {
            if(mKeys.Count == 0) {
                throw new InvalidOperationException("The heap is empty.");
            }
            return mKeys[0];
        }

        /// <summary>
        /// Removes the root of this tree.
        /// </summary>
        /// <returns>Returns the root.</returns>
        public TValue RemoveRoot()
        {
            if (mItems.Count == 0)
                throw new InvalidOperationException("The heap is empty.");

            TValue rootItem = mItems[0];

            // Obtain the last item in the list

            TKey lastKey = mKeys[mItems.Count - 1];
            TValue lastItem = mItems[mItems.Count - 1];

            // Delete the last item from the list
            mKeys.RemoveAt(mItems.Count - 1);
            mItems.RemoveAt(mItems.Count - 1);
            // Only the removed root leaves the set; a HashSet holds one entry per item, so if the
            // same item was inserted twice, Contains then reports false while a copy remains.
            if(mUseHashSet) {
                mHash.Remove(rootItem);
            }

            // Move the root item down until it's priority is >= than its descendents
            // or until it hits a leaf node
            if (mItems.Count > 0)
            {

                int i = 0;

                // Only indexes below Count/2 have a child, so the loop stops at a leaf. The
                // smaller child moves up until the last entry's key is not larger than it.
                // Example: keys [1,3,2,5,4] lose root 1; last key 4 leaves [1,3,2,5]; at i = 0 the
                // children are 3 and 2, so 2 moves up and i becomes 2, which has no child, so 4
                // lands there: [2,3,4,5].
                while (i < mItems.Count / 2)
                {

                    int j = (2 * i) + 1;

                    // A right child exists only when j + 1 is still inside the list.
                    if (j < mItems.Count - 1)
                        if (mKeys[j].CompareTo(mKeys[j + 1]) > 0)
                            ++j;

                    if (mKeys[j].CompareTo(lastKey) >= 0)
                        break;
                    mKeys[i] = mKeys[j];
                    mItems[i] = mItems[j];
                    i = j;
                }
                mKeys[i] = lastKey;
                mItems[i] = lastItem;
            }

            return rootItem;
        }

        /// <summary>
        /// Returns whether or not this heap contains a specific item.
        /// </summary>
        public bool Contains(TValue item) {
            // Contains depends on the set; a heap built without one throws rather than scanning.
            if(!mUseHashSet) {
                throw new InvalidOperationException("Cannot do a Contains() operation without a backing hash set!");
            }
            return mHash.Contains(item);
        }

        /// <summary>
        /// The non-generic form forwards to the generic enumerator above.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() {
            return ((IEnumerable<TValue>)this).GetEnumerator();
        }
    }
}
