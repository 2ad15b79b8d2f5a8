/*
 * Drives the solver through whole frames of 0.02 seconds on scenes built by Scene and checks the
 * results. An emitted stream stays bounded and settles in a layer whose neighbor lists match a
 * brute-force search. Without gravity, pressure and damping still act. Particles stay still while
 * the solver or gravity is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BrireTix.Fluvio;
using Xunit;

namespace Fluvio.Tests
{
	public class SolverTests : Scene
	{
		[Fact]
		public void ParticlesFallAndSettleAsALayerOnTheFloor()
		{
			var fluid = NewFluid();
			NewEmitter(fluid, 200, 100f, new Vector3(0f, 0.5f, 0f));
			int preSolves = 0, postSolves = 0;
			// Each frame must raise OnPreSolve and OnPostSolve exactly once, and the pre-solve
			// step must carry the frame's 0.02 second delta.
			fluid.OnPreSolve += timeStep => { preSolves++; Assert.Equal(0.02f, timeStep.deltaTime); };
			fluid.OnPostSolve += timeStep => postSolves++;

			for (int frame = 0; frame < 500; frame++)
			{
				Play(1);
				foreach (FluidParticle p in Live(fluid))
				{
					float reach = Math.Max(Math.Abs(p._position.x), Math.Max(Math.Abs(p._position.y), Math.Abs(p._position.z)));
					float speed = Math.Max(Math.Abs(p._velocity.x), Math.Max(Math.Abs(p._velocity.y), Math.Abs(p._velocity.z)));
					// Every axis is checked against the bounds, and a NaN makes each comparison
					// false, so it fails here too.
					Assert.True(reach <= 2f && speed <= fluid.velocityLimit, "left the volume, too fast or NaN");
				}
			}

			Assert.Equal(500, preSolves);
			Assert.Equal(500, postSolves);
			// Neighbor lists are rebuilt from the final positions so they can be compared with the
			// brute-force search below.
			fluid._solver.Synchronize();
			fluid._solver.FindNeighbors();
			FluidParticle[] particles = fluid.particles;
			Assert.All(Live(fluid), p => Assert.InRange(p._position.y, -1.91f, -1.6f));
			for (int i = 0; i < particles.Length; i++)
			{
				var expected = Enumerable.Range(0, particles.Length).Where(j => j != i && particles[j].enabled
					&& (particles[j]._position - particles[i]._position).sqrMagnitude <= fluid.smoothingDistance * fluid.smoothingDistance).ToList();
				var found = particles[i]._neighbors.Take(particles[i]._neighborCount).ToList();
				// Lists may be capped: with maxInteractions 8 and 12 particles in range, exactly 8
				// distinct ids must be found, each of them within smoothingDistance.
				Assert.Equal(Math.Min(expected.Count, fluid.maxInteractions), found.Distinct().Count());
				Assert.Subset(new HashSet<int>(expected), new HashSet<int>(found));
			}
		}

		[Fact]
		public void WithoutGravityPressurePushesApartAndDampingSlows()
		{
			var fluid = NewFluid();
			fluid.useGravity = false;
			var emitter = NewEmitter(fluid, 3, 0f, Vector3.zero);
			Play(1);
			int left = fluid.SpawnParticle(emitter, new Vector3(0f, 0f, 0f), Vector3.zero).Value._proxyID;
			int right = fluid.SpawnParticle(emitter, new Vector3(0.1f, 0f, 0f), Vector3.zero).Value._proxyID;
			int lone = fluid.SpawnParticle(emitter, new Vector3(1f, 1f, 1f), Vector3.zero).Value._proxyID;
			FluidParticle moving = fluid.GetParticle(lone);
			moving._velocity = new Vector3(1f, 0.5f, 0f);
			fluid.SetParticle(moving, lone);

			Play(1);

			Assert.True(fluid.GetParticle(left)._position.x < 0f);
			Assert.True(fluid.GetParticle(right)._position.x > 0.1f);
			Vector3 velocity = fluid.GetParticle(lone)._velocity;
			// Far from the pair, the lone particle is slowed but not turned: 1 becomes 0.81 and
			// 0.5 becomes 0.405, the same factor on both axes.
			Assert.Equal(0.81f, velocity.x, 4);
			Assert.Equal(0.405f, velocity.y, 4);
			Assert.Equal(0f, velocity.z);
		}

		[Fact]
		public void SolverOffOrGravityOffKeepsParticlesPut()
		{
			var fluid = NewFluid();
			var emitter = NewEmitter(fluid, 1, 0f, Vector3.zero);
			Play(1);
			int id = fluid.SpawnParticle(emitter, Vector3.zero, Vector3.zero).Value._proxyID;

			fluid.solverEnabled = false;
			Play(5);
			Assert.Equal(Vector3.zero, fluid.GetParticle(id)._position);

			fluid.solverEnabled = true;
			fluid.useGravity = false;
			Play(5);
			// A single particle at rest has no force on it with gravity off, so it stays at the
			// origin; one frame with gravity back moves it down.
			Assert.Equal(Vector3.zero, fluid.GetParticle(id)._position);

			fluid.useGravity = true;
			Play(1);
			Assert.True(fluid.GetParticle(id)._position.y < 0f);
		}
	}
}
