/*
 * Tests the broad-phase grids through the inherited Scene helpers. IndexGrid<int> is tested
 * directly for its cell numbering and neighbour lookups, and FluidIndexGrid is tested with a
 * layout taken from a fluid. The tests fix how an out-of-range position clamps to an edge cell,
 * which cells a query reads in three and in two dimensions, and when the grid's version advances.
 * Query results are collected into lists and compared sorted or as distinct sets, so the order in
 * which cells are visited does not matter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BrireTix.Fluvio;
using BrireTix.Fluvio.BroadPhase;
using Xunit;

namespace Fluvio.Tests
{
	public class BroadPhaseTests : Scene
	{
		/// <summary>
		/// Wraps GetIndex, which takes its position by ref, so each assertion can pass three
		/// literals.
		/// </summary>
		private static int Index(IndexGrid<int> grid, float x, float y, float z)
		{
			var position = new Vector3(x, y, z);
			return grid.GetIndex(ref position);
		}

		[Fact]
		public void CellIndexClampsOutsideTheGrid()
		{
			var grid = new IndexGrid<int>(new Vector3(-5f, -5f, -5f), 0.5f, 10f, 10f, 10f, 4, false);
			Assert.Equal(0, Index(grid, -4.9f, -4.9f, -4.9f));
			// With origin -5 and cell size 0.5, the grid has 20 cells a side. (-3.4, -3.9, -4.4)
			// lies 1.6, 1.1 and 0.6 inside, so in cells 3, 2 and 1, and its index is x + 20 * (y +
			// 20 * z) = 443.
			Assert.Equal(3 + 20 * (2 + 20 * 1), Index(grid, -3.4f, -3.9f, -4.4f));
			// Every axis clamps to cell 19 here, including z = 5 on the far edge, giving 19 + 20 *
			// (19 + 20 * 19) = 7999, the last of 8000 cells. The next line clamps every axis to 0.
			Assert.Equal(7999, Index(grid, 100f, 300f, 5f));
			Assert.Equal(0, Index(grid, -100f, -300f, -5.1f));
		}

		[Fact]
		public void QueryReadsTheTwentySevenCellsAround()
		{
			var grid = new IndexGrid<int>(Vector3.zero, 1f, 5f, 5f, 5f, 4, false);
			int id = 0;
			for (int x = 0; x < 5; x++)
			{
				for (int y = 0; y < 5; y++)
				{
					for (int z = 0; z < 5; z++)
					{
						// Puts one ID in each unit cell, numbered z + 5 * (y + 5 * x) because x is
						// the outer loop.
						var position = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f);
						grid.Add(id++, ref position);
					}
				}
			}
			var found = new List<int>();
			var middle = new Vector3(2.5f, 2.5f, 2.5f);
			grid.Query(ref middle, found);
			// The middle cell (2, 2, 2) has all 26 neighbours inside the grid, so 27 distinct IDs
			// come back.
			Assert.Equal(27, found.Distinct().Count());
			found.Clear();
			var corner = new Vector3(0.2f, 0.2f, 0.2f);
			grid.Query(ref corner, found);
			// Around the corner cell only x, y and z in {0, 1} exist, so the eight IDs are 0, 1,
			// 5, 6, 25, 26, 30 and 31.
			Assert.Equal(new[] { 0, 1, 5, 6, 25, 26, 30, 31 }, found.OrderBy(i => i));

			// A cell holding more than the bucket size survives a second Initialize.
			for (int i = 0; i < 4; i++)
			{
				grid.Add(id++, ref middle);
			}
			// Uses the same settings as the constructor. The middle cell now holds five IDs
			// against a bucket size of 4.
			grid.Initialize(Vector3.zero, 1f, 5f, 5f, 5f, 4, false);
			found.Clear();
			grid.Query(ref middle, found);
			// The 27 IDs from the first fill plus the four just added.
			Assert.Equal(31, found.Count);
		}

		[Theory]
		[InlineData(FluidAxes.XY)]
		[InlineData(FluidAxes.XZ)]
		[InlineData(FluidAxes.YZ)]
		public void FlatLayoutsQueryTheCellsAroundInThePlane(FluidAxes axes)
		{
			var fluid = NewFluid();
			fluid.dimensions = axes;
			fluid.smoothingDistance = 0.4f;
			NewEmitter(fluid, 100, 0f, Vector3.zero);
			Play(1);
			var grid = new FluidIndexGrid(fluid);
			var cells = new List<Vector3>();
			for (int a = 0; a < 10; a++)
			{
				for (int b = 0; b < 10; b++)
				{
					// Places points 0.4 apart, the smoothing distance, on a 10 by 10 layout
					// centred on the origin. The axis left out stays at 0.
					float u = -1.8f + 0.4f * a, v = -1.8f + 0.4f * b;
					var position = axes == FluidAxes.XY ? new Vector3(u, v, 0f) : axes == FluidAxes.XZ ? new Vector3(u, 0f, v) : new Vector3(0f, u, v);
					cells.Add(position);
					grid.AddProxy(ref position);
				}
			}
			for (int i = 0; i < cells.Count; i++)
			{
				// ID j is expected where its row j / 10 and its column j % 10 are each within one
				// of point i's. That gives nine IDs for an inner point, six on an edge and four at
				// a corner.
				var expected = Enumerable.Range(0, cells.Count).Where(j => System.Math.Abs(j / 10 - i / 10) <= 1 && System.Math.Abs(j % 10 - i % 10) <= 1);
				Assert.Equal(expected, Query(grid, cells[i]).OrderBy(j => j));
			}
		}

		[Fact]
		public void ProxiesRefileOnEnteringAnotherCellOrShiftingAndRebuildOnlyOnChange()
		{
			var fluid = NewFluid();
			fluid.smoothingDistance = 0.4f;
			NewEmitter(fluid, 1, 0f, Vector3.zero);
			Play(1);
			var grid = new FluidIndexGrid(fluid);
			var start = new Vector3(0.05f, 0.2f, 0.2f);
			int id = grid.AddProxy(ref start);

			long version = grid.version;
			var sameCell = new Vector3(0.35f, 0.2f, 0.2f);
			// Moving from x 0.05 to 0.35 keeps the proxy in its cell, so the version holds. The
			// move to 0.45 refiles it and bumps the version once.
			grid.MoveProxy(id, ref sameCell);
			Assert.Equal(version, grid.version);
			var nextCell = new Vector3(0.45f, 0.2f, 0.2f);
			grid.MoveProxy(id, ref nextCell);
			Assert.Equal(version + 1, grid.version);
			// A query from 1.1, past its new cell, finds the proxy. A query from -0.5, beyond its
			// old cell, does not.
			Assert.Contains(id, Query(grid, new Vector3(1.1f, 0.2f, 0.2f)));
			Assert.DoesNotContain(id, Query(grid, new Vector3(-0.5f, 0.2f, 0.2f)));

			version = grid.version;
			// Initialize with an unchanged fluid keeps the version. After the fluid's transform
			// moves, the next Initialize rebuilds once and files the proxy again at its stored
			// position.
			grid.Initialize(fluid);
			Assert.Equal(version, grid.version);
			fluid.cachedTransform.position = new Vector3(0f, 1f, 0f);
			grid.Initialize(fluid);
			Assert.Equal(version + 1, grid.version);
			Assert.Contains(id, Query(grid, new Vector3(0.45f, 0.2f, 0.2f)));

			// Removing a proxy refiles the later ones under their shifted IDs; dropped ones leave.
			var far = new Vector3(1.5f, 0.2f, 0.2f);
			grid.AddProxy(ref far);
			grid.RemoveProxy(id);
			// The far proxy was added second. After the first proxy is removed it answers as ID 0,
			// and capacity 0 drops it as well.
			Assert.Equal(new[] { 0 }, Query(grid, far));
			grid.SetCapacity(0);
			Assert.Empty(Query(grid, far));
		}
	}
}
