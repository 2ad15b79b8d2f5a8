/*
 * Holds eight values of one type in separate struct fields, read and written through an indexer
 * whose switch maps index 0 to 7 onto the fields.
 */
using System;

namespace BrireTix.Fluvio.BroadPhase
{
	/// <summary>
	/// Eight values held in a struct, so that a loop can use them without allocating.
	/// </summary>
	internal struct FixedArray8<T>
	{
		/// <summary>
		/// Because these are struct fields, copying the struct copies all eight values, so a write
		/// through a copy leaves the original unchanged.
		/// </summary>
		private T m_Item0, m_Item1, m_Item2, m_Item3, m_Item4, m_Item5, m_Item6, m_Item7;

		public T this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m_Item0;
					case 1: return m_Item1;
					case 2: return m_Item2;
					case 3: return m_Item3;
					case 4: return m_Item4;
					case 5: return m_Item5;
					case 6: return m_Item6;
					case 7: return m_Item7;
					// Any index outside 0 to 7 throws here; for example, 8 or -1 throws rather
					// than wrapping around.
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: m_Item0 = value; break;
					case 1: m_Item1 = value; break;
					case 2: m_Item2 = value; break;
					case 3: m_Item3 = value; break;
					case 4: m_Item4 = value; break;
					case 5: m_Item5 = value; break;
					case 6: m_Item6 = value; break;
					case 7: m_Item7 = value; break;
					// The setter checks the index the same way, so no field is written on a bad
					// index.
					default: throw new IndexOutOfRangeException();
				}
			}
		}
	}
}
