/*
 * Buckets objects into a uniform grid of cubic cells, each a List<T> created on first use, stored
 * in one flattened array. Initialize sets the origin, cell size and per-axis cell counts; GetIndex
 * clamps a position to a cell and flattens its coordinates. Add returns the cell index it used,
 * and Remove needs that same index back, so callers must keep it. Query gathers the contents of
 * the cell holding a position and of its neighbours, and DrawDebug outlines every non-empty cell
 * in view with GL lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrireTix.Fluvio.BroadPhase
{
    internal sealed class IndexGrid<T>
    {
        /// <summary>
        /// One entry per cell, null until the first Add into that cell.
        /// </summary>
        List<T>[] m_Grid;
        float m_CellSpace;
        int   m_BucketSize;

        /// <summary>
        /// Cells per axis, stored as bytes and never below 1.
        /// </summary>
        byte m_Width;
        byte m_Height;
        byte m_Depth;

        /// <summary>
        /// Chooses whether the flattened index multiplies z by the height count or by the depth
        /// count.
        /// </summary>
        bool m_UseHeightInArray;

        Vector3 m_Offset;

        public IndexGrid(Vector3 offset, float cellSpace, float w, float h, float d, int bucketSize, bool useHeightInArray)
        {
            Initialize(offset, cellSpace, w, h, d, bucketSize, useHeightInArray);
        }

        public void Initialize(Vector3 offset, float cellSpace, float w, float h, float d, int bucketSize, bool useHeightInArray)
        {
            m_Offset = offset;
            m_CellSpace = cellSpace;
            m_BucketSize = bucketSize;

            // The cell count is the extent divided by the cell size, truncated. Example: w = 10
            // and cellSpace = 2 give 5 cells; a flat axis whose extent equals cellSpace gives 1;
            // an extent smaller than one cell gives 0, which Max raises to 1.
            m_Width = Max((byte)(w / cellSpace), 1);
            m_Height = Max((byte)(h / cellSpace), 1);
            m_Depth = Max((byte)(d / cellSpace), 1);

            m_UseHeightInArray = useHeightInArray;

            // Example: 5 x 5 x 1 gives 25 cells.
            int gridLength = m_Width * m_Height * m_Depth;
            // Array.Resize keeps the existing cell lists. Only the cells that already exist get
            // their capacity reset, never below what they hold; new ones stay null until Add
            // creates them.
            Array.Resize(ref m_Grid, gridLength);
            
            for (int i = 0; i < gridLength; ++i)
            {
                if (m_Grid[i] != null)
                {
                    m_Grid[i].Capacity = Math.Max(m_BucketSize, m_Grid[i].Count);
                }
            }
        }

        /// <summary>
        /// Lists are emptied but kept, so their cells stay allocated for reuse.
        /// </summary>
        public void Clear()
        {
            var grid = m_Grid;
            for (int i = 0, l = grid.Length; i < l; ++i)
            {
                if (grid[i] != null)
                {
                    grid[i].Clear();
                }
            }
        }

        public int Add(T obj, ref Vector3 position)
        {
            // A position outside the grid is clamped into an edge cell, so Add never fails on
            // range.
            int index = GetIndex(ref position);
            var value = m_Grid[index];
            if (value == null)
            {
                // New cells start with room for bucketSize objects; this is only a starting size,
                // and more can be added.
                value = new List<T>(m_BucketSize);
                m_Grid[index] = value;
            }
            value.Add(obj);
            // Callers store this index to pass to Remove later; Remove does not look the object up
            // by position.
            return index;
        }

        public bool Remove(T obj, int index)
        {
            // Removes one occurrence from the given cell using List<T>.Remove's default equality;
            // an index past the array returns false.
            if (obj != null && index < m_Grid.Length)
            {
                return m_Grid[index].Remove(obj);
            }

            return false;
        }

        public bool Contains(T obj, ref Vector3 position)
        {
            int index = GetIndex(ref position);
            List<T> list = m_Grid[index];
            if (list == null)
                return false;

            return list.Contains(obj);
        }

        /// <summary>
        /// Example: offset x = -5, cellSpace = 2 and position x = 0.9 give 5.9 / 2 = 2.95,
        /// truncated to cell 2; position x = 20 gives 12.5, clamped to width - 1.
        /// </summary>
        public int GetIndex(ref Vector3 position)
        {
            bool useHeightInArray = m_UseHeightInArray;
            float cellSpace = m_CellSpace;
            byte w = m_Width;
            byte h = m_Height;
            byte d = m_Depth;

            Vector3 offset = m_Offset;
            byte x = GetXIndex(ref position, ref offset, cellSpace, w);
            byte y = GetYIndex(ref position, ref offset, cellSpace, h);
            byte z = GetZIndex(ref position, ref offset, cellSpace, d);

            return GetIndex(x, y, z, w, useHeightInArray ? h : d);
        }

        byte GetXIndex(ref Vector3 position, ref Vector3 offset, float cellSpace, byte width)
        {
            // The offset is subtracted before dividing, and the result is clamped before the cast
            // to byte, so positions beyond the far edge land in the last cell and positions before
            // the near edge in the first.
            return (byte)Mathf.Clamp((position.x - offset.x) / cellSpace, 0, width - 1);
        }

        byte GetYIndex(ref Vector3 position, ref Vector3 offset, float cellSpace, byte height)
        {
            return (byte)Mathf.Clamp((position.y - offset.y) / cellSpace, 0, height - 1);
        }

        byte GetZIndex(ref Vector3 position, ref Vector3 offset, float cellSpace, byte depth)
        {
            return (byte)Mathf.Clamp((position.z - offset.z) / cellSpace, 0, depth - 1);
        }

        /// <summary>
        /// Flattens as x + w * (y + dh * z), where dh is the height count when useHeightInArray is
        /// set and the depth count otherwise. Example: w = 5, h = 1 with useHeightInArray, x = 2, y
        /// = 0 and z = 3 give 2 + 5 * (0 + 1 * 3) = 17.
        /// </summary>
        int GetIndex(byte x, byte y, byte z, byte w, byte dh)
        {
            return x + (w * (y + (dh * z)));
        }

        static byte Max(byte value1, byte value2)
        {
            return (value1 < value2) ? value2 : value1;
        }

        /// <summary>
        /// Cells are laid out from the offset corner; each box is centred half a cell in on every
        /// axis.
        /// </summary>
        Bounds GetBoundingBox(byte x, byte y, byte z, float cellSpace, ref Vector3 offset)
        {
            Vector3 center = new Vector3((x + 0.5f) * cellSpace, (y + 0.5f) * cellSpace, (z + 0.5f) * cellSpace) + offset;
            return new Bounds(center, new Vector3(cellSpace, cellSpace, cellSpace));
        }

        public int DrawDebug(Plane[] frustum, Material material, Color color, FluidAxes axes, Vector3 position)
        {
            // The material's first pass must be set before GL drawing; all edges go in one LINES
            // batch.
            material.SetPass(0);
            GL.Color(color);
            GL.Begin(GL.LINES);
            int count = Draw(frustum, axes, ref position);
            GL.End();
            return count;
        }

        int Draw(Plane[] frustum, FluidAxes axes, ref Vector3 pos)
        {
            int count = 0;

            byte w = m_Width;
            byte h = m_Height;
            byte d = m_Depth;
            FixedArray8<Vector3> transformedPoints = new FixedArray8<Vector3>();
            bool useHeightInArray = m_UseHeightInArray;
            float cellSpace = m_CellSpace;
            Vector3 offset = m_Offset;
            // Walks every cell, so cost grows with the whole grid, not only with occupied cells.
            for (byte i = 0; i < w; ++i)
            {
                for (byte j = 0; j < h; ++j)
                {
                    for (byte k = 0; k < d; ++k)
                    {
                        Bounds bounds = GetBoundingBox(i, j, k, cellSpace, ref offset);
                        // For a flat fluid the unused axis is drawn at the given position's
                        // coordinate rather than at the cell's own centre.
                        switch (axes)
                        {
                            case FluidAxes.XY:
                                bounds.center = new Vector3(bounds.center.x, bounds.center.y, pos.z);
                                break;

                            case FluidAxes.XZ:
                                bounds.center = new Vector3(bounds.center.x, pos.y, bounds.center.z);
                                break;

                            case FluidAxes.YZ:
                                bounds.center = new Vector3(pos.x, bounds.center.y, bounds.center.z);
                                break;
                        }

                        if (!GeometryUtility.TestPlanesAABB(frustum, bounds))
                        {
                            continue;
                        }

                        int index = GetIndex(i, j, k, w, useHeightInArray ? h : d);
                        var list = m_Grid[index];
                        if (list != null && list.Count > 0)
                        {
                            // Points 0 to 3 are the top face at max y and points 4 to 7 the bottom
                            // face, each listed in the same order around its face, so point n + 4
                            // lies directly below point n.
                            transformedPoints[0] = bounds.max;
                            transformedPoints[1] = new Vector3(bounds.min.x, bounds.max.y, bounds.max.z);
                            transformedPoints[2] = new Vector3(bounds.min.x, bounds.max.y, bounds.min.z);
                            transformedPoints[3] = new Vector3(bounds.max.x, bounds.max.y, bounds.min.z);
                            transformedPoints[4] = new Vector3(bounds.max.x, bounds.min.y, bounds.max.z);
                            transformedPoints[5] = new Vector3(bounds.min.x, bounds.min.y, bounds.max.z);
                            transformedPoints[6] = bounds.min;
                            transformedPoints[7] = new Vector3(bounds.max.x, bounds.min.y, bounds.min.z);

                            // Each pass draws three edges: the top edge from n to the next top
                            // point, the vertical edge from n to n + 4, and the bottom edge from n
                            // + 4 to the next bottom point; four passes give all twelve edges.
                            for (var n = 0; n < 4; ++n)
                            {
                                GL.Vertex3(transformedPoints[n].x, transformedPoints[n].y, transformedPoints[n].z);
                                var index2 = (n + 1) % 4;
                                GL.Vertex3(transformedPoints[index2].x, transformedPoints[index2].y, transformedPoints[index2].z);

                                index2 = n + 4;
                                GL.Vertex3(transformedPoints[n].x, transformedPoints[n].y, transformedPoints[n].z);
                                GL.Vertex3(transformedPoints[index2].x, transformedPoints[index2].y, transformedPoints[index2].z);

                                GL.Vertex3(transformedPoints[index2].x, transformedPoints[index2].y, transformedPoints[index2].z);
                                index2 = 4 + ((n + 1) % 4);
                                GL.Vertex3(transformedPoints[index2].x, transformedPoints[index2].y, transformedPoints[index2].z);
                            }
                            // The count is the number of stored objects in drawn cells, not the
                            // number of cells.
                            count += list.Count;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Appends to neighbors without clearing it.
        /// </summary>
        public void Query(ref Vector3 position, List<T> neighbors)
        {
            byte x = 0, y = 0, z = 0;

            List<T> objs = null;
            int index;

            var w = m_Width;
            var h = m_Height;
            var d = m_Depth;
            var cellSpace = m_CellSpace;
            var useHeightInArray = m_UseHeightInArray;
            var offset = m_Offset;

            for (int i = -1; i < 2; ++i)
            {
                for (int j = -1; j < 2; ++j)
                {
                    for (int k = -1; k < 2; ++k)
                    {
                        // The centre cell is recomputed on every pass because x, y and z are
                        // shifted in place below.
                        if (w != 0) { x = GetXIndex(ref position, ref offset, cellSpace, w); }
                        if (h != 0) { y = GetYIndex(ref position, ref offset, cellSpace, h); }
                        if (d != 0) { z = GetZIndex(ref position, ref offset, cellSpace, d); }

                        // skip if out of range (below 0)
                        if (
                            (((w != 0) && x == 0 && i < 0) ||
                            ((h != 0) && y == 0 && j < 0) ||
                            ((d != 0) && z == 0 && k < 0)))
                            continue;

                        // Casting -1 to byte gives 255, and unchecked byte addition wraps, so
                        // adding it steps down by one; the skip above keeps 0 from wrapping. A
                        // step past the last cell is rejected by the range check below. Example:
                        // with d = 1, z is 0, so k = -1 is skipped and k = 1 gives 1, which fails
                        // z < d, leaving 9 cells instead of 27.
                        x += (byte)i; y += (byte)j; z += (byte)k;
                        if (x < w && y < h && z < d)
                        {
                            index = GetIndex(x, y, z, w, useHeightInArray ? h : d);
                            objs = m_Grid[index];

                            if (objs != null)
                            {
                                // Cells never filled are null and add nothing.
                                neighbors.AddRange(objs);
                            }
                        }
                    }
                }
            }
        }
    }
}
