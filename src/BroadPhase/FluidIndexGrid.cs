/*
 * Files each fluid particle, identified by its position in the proxy list, into a uniform
 * IndexGrid and answers neighbour queries from the cells around a point. Initialize sizes the grid
 * as a cube of the fluid's broad-phase size, centred on its transform plus an offset, and refiles
 * every proxy when any of those settings change. AddProxy, MoveProxy, RemoveProxy and SetCapacity
 * keep m_Indices, the cell each proxy sits in, in step with the grid. Adds, removals, cell changes
 * and rebuilds raise version. Query collects every ID in the neighbouring cells and passes each to
 * a callback.
 */
using System;
using System.Collections.Generic;
using BrireTix.Fluvio.ObjectModel;
using UnityEngine;

namespace BrireTix.Fluvio.BroadPhase
{
	internal sealed class FluidIndexGrid : IDisposable, IFluidBroadPhase, IResettable
	{
		/// <summary>
		/// m_Proxies, m_OldPositions and m_Indices are indexed by proxy ID and must keep the same
		/// length; m_QueryResults is a buffer reused by Query.
		/// </summary>
		private List<Vector3> m_OldPositions;
		private List<Vector3> m_Proxies;
		private List<int>     m_Indices;
		private List<int>     m_QueryResults;

		private IndexGrid<int> m_Grid;
		private Fluid m_Fluid;
		private float m_TreeSize;
		private Vector3 m_GridOffset;

		private Vector3 m_Position;
		private float m_CellSize;
		private FluidAxes m_Dimensions;
		private int m_MaxInteractions;
        private long m_Version;

		public FluidIndexGrid(Fluid fluid)
		{
			m_Proxies = new List<Vector3>();
			m_OldPositions = new List<Vector3>();
			m_Indices = new List<int>();
			m_QueryResults = new List<int>();

			this.Initialize(fluid);
		}

		public void Initialize(Fluid fluid)
		{
			m_Fluid = fluid;
			// A zero or negative broad-phase size is raised to a tiny positive one.
			float treeSize = Mathf.Max(1e-5f, m_Fluid.broadPhaseSize);
			float cellSize = m_Fluid.smoothingDistance;

			// For a flat fluid the unused axis is one cell thick: its extent equals the cell size,
			// so IndexGrid gives it a single cell. XZ sets useHeightInArray so the flattened index
			// multiplies z by the height count rather than the depth count.
			Vector3 gridSize = new Vector3(treeSize, treeSize, treeSize);
			bool useHeightInArray = false;
			switch (m_Fluid.dimensions)
			{
				case FluidAxes.XY:
					gridSize.z = cellSize;
					break;

				case FluidAxes.XZ:
					gridSize.y = cellSize;
					useHeightInArray = true;
					break;

				case FluidAxes.YZ:
					gridSize.x = cellSize;
					break;
			}

			if (m_Grid != null)
			{
				// The grid is rebuilt only when its origin, size, cell size, axes or cell capacity
				// has changed; otherwise calling Initialize again keeps the existing filing.
				if (m_GridOffset != m_Fluid.broadPhaseOffset ||
					m_Position != m_Fluid.cachedTransform.position ||
					m_TreeSize != treeSize ||
					m_CellSize != cellSize ||
					m_Dimensions != m_Fluid.dimensions ||
					m_MaxInteractions != m_Fluid.maxInteractions)
				{
					m_Position = m_Fluid.cachedTransform.position;
					m_GridOffset = m_Fluid.broadPhaseOffset;
					m_TreeSize = treeSize;
					m_CellSize = cellSize;
					m_Dimensions = m_Fluid.dimensions;
					m_MaxInteractions = m_Fluid.maxInteractions;
					// Example: a transform at the origin, size 10 and no offset put the grid's
					// corner at (-5,-5,-5), so the grid spans -5 to 5 on each axis.
					Vector3 startingPos = m_Position - new Vector3(m_TreeSize * 0.5f, m_TreeSize * 0.5f, m_TreeSize * 0.5f) + m_GridOffset;
					// The cells are emptied first: a cell's capacity can't be set below its count.
					m_Grid.Clear();
					m_Grid.Initialize(startingPos, m_Fluid.smoothingDistance, gridSize.x, gridSize.y, gridSize.z, 
						m_Fluid.maxInteractions, useHeightInArray);
					m_Indices.Clear();
					// Every proxy is refiled from its current position into the rebuilt cells, and
					// m_Indices is rebuilt in the same ID order.
					for (int i = 0; i < m_Proxies.Count; ++i)
					{
						Vector3 p = m_Proxies[i];
						m_Indices.Add(m_Grid.Add(i, ref p));
					}
                    m_Version++;
				}
			}
			else
			{
				m_Position = m_Fluid.cachedTransform.position;
				m_GridOffset = m_Fluid.broadPhaseOffset;
				m_TreeSize = treeSize;
				m_CellSize = cellSize;
				m_Dimensions = m_Fluid.dimensions;
				m_MaxInteractions = m_Fluid.maxInteractions;
				Vector3 startingPos = m_Position - new Vector3(m_TreeSize * 0.5f, m_TreeSize * 0.5f, m_TreeSize * 0.5f) + m_GridOffset;
				m_Grid = new IndexGrid<int>(startingPos, m_Fluid.smoothingDistance, gridSize.x, gridSize.y, gridSize.z, 
					m_Fluid.maxInteractions, useHeightInArray);
                m_Version++;
			}
		}

		/// <summary>
		/// The returned ID is the proxy's position in the lists; it stays valid only until a lower
		/// ID is removed.
		/// </summary>
		public int AddProxy(ref Vector3 position)
		{
			m_Proxies.Add(position);
			m_OldPositions.Add(position);
			int index = m_Proxies.Count - 1;
			m_Indices.Add(m_Grid.Add(index, ref position));
            m_Version++;
			return index;
		}

		public void RemoveProxy(int ID)
		{
			// Removing a proxy shifts every later ID down by one, so each later proxy is refiled
			// under its new ID.
			if (ID < m_Proxies.Count)
			{
				m_Proxies.RemoveAt(ID);
			}
			if (ID < m_Indices.Count)
			{
				m_Grid.Remove(ID, m_Indices[ID]);
				m_Indices.RemoveAt(ID);
				// m_Proxies was shifted first, so m_Proxies[i] already holds the position of the
				// proxy whose old ID was i + 1, and that old ID is what its cell still lists.
				for (int i = ID; i < m_Indices.Count; ++i)
				{
					Vector3 p = m_Proxies[i];
					m_Grid.Remove(i + 1, m_Indices[i]);
					m_Indices[i] = m_Grid.Add(i, ref p);
				}
			}
			if (ID < m_OldPositions.Count)
			{
				m_OldPositions.RemoveAt(ID);
			}
            m_Version++;
		}

		public void MoveProxy(int ID, ref Vector3 position)
		{
			// IDs past the end are ignored.
			if (ID >= m_OldPositions.Count)
				return;

			m_Proxies[ID] = position;

			// A particle is refiled as soon as it enters another cell: a query reads only the 27
			// cells around its own position, so a proxy left in its old cell could be missed.
			if (m_Grid.GetIndex(ref position) != m_Indices[ID])
			{
				m_Grid.Remove(ID, m_Indices[ID]);
				m_Indices[ID] = m_Grid.Add(ID, ref position);
                m_Version++;
			}
			m_OldPositions[ID] = position;
		}

		public void Rebalance()
		{
		}

		public void SetCapacity(int count)
		{
			// Each list is trimmed from the end before its capacity is lowered, because List<T>
			// throws when Capacity is set below Count.
			if (m_Proxies.Count > count)
			{
				for (int i = m_Proxies.Count - 1; i >= count; --i)
				{
					m_Proxies.RemoveAt(i);
				}
			}
			m_Proxies.Capacity = count;

			if (m_OldPositions.Count > count)
			{
				for (int i = m_OldPositions.Count - 1; i >= count; --i)
				{
					m_OldPositions.RemoveAt(i);
				}
			}
			m_OldPositions.Capacity = count;

			if (m_Indices.Count > count)
			{
				for (int i = m_Indices.Count - 1; i >= count; --i)
				{
					// A dropped proxy leaves its cell too.
					m_Grid.Remove(i, m_Indices[i]);
					m_Indices.RemoveAt(i);
				}
			}
			m_Indices.Capacity = count;

			if (m_QueryResults.Count > count)
			{
				for (int i = m_QueryResults.Count - 1; i >= count; --i)
				{
					m_QueryResults.RemoveAt(i);
				}
			}
			m_QueryResults.Capacity = count;
		}

		public void Query(IFluidTreeQueryCallback callback, ref Vector3 position, float radius)
		{
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			// Cleared first because IndexGrid.Query appends without clearing.
			m_QueryResults.Clear();
			// Candidates come from whole cells and no distance test is made here, so the callback
			// sees every ID in the 27 cells around the position, or 9 for a flat fluid.
			m_Grid.Query(ref position, m_QueryResults);

			for (int i = 0; i < m_QueryResults.Count; ++i)
			{
				bool result = true;
				// IDs at or past the fluid's particle count are skipped, but they do not end the
				// query.
				if (m_QueryResults[i] < m_Fluid._particles.Count)
				{
					result = callback.FluidTreeQueryCallback(m_QueryResults[i]);
				}

				if (result == false)
				{
					// The user returned false, terminate the query.
					return;
				}
			}
		}

		public bool isDirty { get { return false; } }
        public long version { get { return m_Version; } }
		public FluidBroadPhaseType broadPhaseType { get { return FluidBroadPhaseType.IndexGrid; } }
		public void SetDirty() { }
		public int DrawDebug(Camera camera)
		{
			// Cells outside the camera frustum are skipped; the return value is the number of
			// proxies in the cells that were drawn.
			Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(camera);
			return m_Grid.DrawDebug(frustumPlanes, GetLineMaterial(), Color.white, m_Fluid.dimensions, m_Fluid.cachedTransform.position);
		}

		private static Material GetLineMaterial()
		{
			// The material is static, so all instances share it and it is built once. Unity's
			// object test turns false after the object is destroyed, so a destroyed material is
			// rebuilt on the next draw.
			if (!m_LineMaterial)
			{
				m_LineMaterial = new Material(@"Shader ""Lines/Colored Blended"" {SubShader { Pass {     Blend SrcAlpha OneMinusSrcAlpha     ZWrite Off Cull Off Fog { Mode Off }     BindChannels {      Bind ""vertex"", vertex Bind ""color"", color }} } }");
				m_LineMaterial.hideFlags = HideFlags.HideAndDontSave;
				m_LineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_LineMaterial;
		}

		private static Material m_LineMaterial;
		public void Dispose()
		{
			// Destroys the shared static material, which affects every instance until
			// GetLineMaterial rebuilds it.
			if (m_LineMaterial)
			{
				UnityEngine.Object.DestroyImmediate(m_LineMaterial);
			}
		}

        private ResetDelegate OnResetObject_INTERNAL;
        public event ResetDelegate OnResetObject
        {
            add { OnResetObject_INTERNAL += value; }
            remove { OnResetObject_INTERNAL -= value; }
        }
        /// <summary>
        /// Only raises version, so anything comparing version sees a change.
        /// </summary>
        public void ResetObject()
        {
            m_Version++;
        }
	}
}
