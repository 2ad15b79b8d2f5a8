/*
 * Plays fluids and emitters frame by frame through the inherited Scene helpers and checks the
 * particle pool. The tests cover how the pool fills from an emitter and which events that raises.
 * They check that spawning and despawning keep the fluid's and the emitter's counts equal. They
 * also follow how the pool is sized and reallocated as emitters are added, changed, removed or
 * destroyed. The assertions inspect the particles that Live returns.
 */
using System;
using System.Linq;
using UnityEngine;
using BrireTix.Fluvio;
using BrireTix.Fluvio.Emitters;
using Xunit;

namespace Fluvio.Tests
{
	public class EmitterTests : Scene
	{
		[Fact]
		public void FluidFillsFromItsEmitter()
		{
			var fluid = NewFluid();
			var allocations = 0;
			// The pool is allocated once, straight from empty to the emitter's maximum of 50,
			// rather than growing as particles appear.
			fluid.OnAllocation += (oldCount, newCount) => { allocations++; Assert.Equal(0, oldCount); Assert.Equal(50, newCount); };
			var emitter = NewEmitter(fluid, 50, 100f, Vector3.zero);
			var emissions = 0;
			fluid.OnFluidEmission += (e, p) => emissions++;

			Play(1);
			// At emission rate 100 the first frame emits two particles. After 40 frames all 50 are
			// live, with one emission event each.
			Assert.Equal(2, fluid.activeParticleCount);
			Play(39);

			Assert.Equal(1, allocations);
			Assert.Equal(50, fluid.activeParticleCount);
			Assert.Equal(50, emitter._particleCount);
			Assert.Equal(50, emissions);
			Assert.Equal(50, fluid.particles.Length);
			// An 80-slot array takes all 50 particles, and the number copied is returned.
			Assert.Equal(50, fluid.GetParticles(new FluidParticle[80]));
			Assert.Equal(fluid.particleMass * 50, fluid.fluidMass);
			Bounds bounds = fluid.GetFluidBounds();
			// Every live particle must lie within the fluid's bounds, borders included.
			Assert.All(Live(fluid), p => Assert.True(p.position.x >= bounds.min.x && p.position.y >= bounds.min.y && p.position.z >= bounds.min.z
				&& p.position.x <= bounds.max.x && p.position.y <= bounds.max.y && p.position.z <= bounds.max.z));
		}

		[Fact]
		public void SpawnAndDespawnKeepTheCounts()
		{
			var fluid = NewFluid();
			var emitter = NewEmitter(fluid, 10, 500f, Vector3.zero);
			Play(1);
			emitter.emissionRate = 0f;
			// The emitter is already at its maximum of 10, so a spawn gives null instead of a
			// particle.
			Assert.Null(fluid.SpawnParticle(emitter, Vector3.zero, Vector3.zero));

			FluidParticle particle = Live(fluid)[3];
			fluid.DespawnParticle(particle);
			Assert.Equal(9, fluid.activeParticleCount);
			Assert.Equal(9, emitter._particleCount);
			// The slot at that proxy ID now holds a dead particle, so despawning it again throws.
			// The next spawn takes the same ID back.
			Assert.Throws<ArgumentException>(() => fluid.DespawnParticle(fluid.GetParticle(particle._proxyID)));
			Assert.Equal(particle._proxyID, fluid.SpawnParticle(emitter, Vector3.zero, Vector3.zero).Value._proxyID);

			FluidParticle delayed = Live(fluid)[0];
			fluid.DespawnParticle(delayed, 0.1f);
			// A second delayed despawn of the same particle is not counted twice. The count is
			// still 10 after four frames and drops to 9, not 8, after two more.
			fluid.DespawnParticle(delayed, 0.1f);
			Play(4);
			Assert.Equal(10, fluid.activeParticleCount);
			Play(2);
			Assert.Equal(9, fluid.activeParticleCount);
			Assert.Equal(9, Live(fluid).Length);
		}

		[Fact]
		public void PoolFollowsTheEmitters()
		{
			var fluid = NewFluid();
			var first = NewEmitter(fluid, 50, 100f, Vector3.zero);
			Play(2);
			first.maxParticles = 80;
			// Raising the maximum takes effect a frame late: the pool is still 50 after this frame
			// and 80 after the next.
			Play(1);
			Assert.Equal(50, fluid.particleCount);
			Play(1);
			Assert.Equal(80, fluid.particleCount);

			var second = NewEmitter(fluid, 20, 100f, Vector3.zero);
			Play(1);
			// The pool is the sum of the emitters' maxima, 80 + 20.
			Assert.Equal(100, fluid.particleCount);
			// NewEmitter has already added the second emitter, so adding it again throws.
			Assert.Throws<ArgumentException>(() => fluid.AddEmitter(second));
			var one = new FluidEmitter[1];
			Assert.Equal(1, fluid.GetEmitters(one));
			Assert.Same(first, one[0]);

			fluid.RemoveEmitter(second);
			Assert.Null(second.fluid);
			Assert.Equal(1, fluid.emitterCount);
			Assert.Equal(new[] { first }, fluid.emitters);
			Assert.Throws<ArgumentException>(() => fluid.RemoveEmitter(second));

			// A destroyed emitter dropped by a reallocation, then by a removal: the IDs follow.
			var more = Enumerable.Range(0, 5).Select(i => NewEmitter(fluid, 5, 0f, Vector3.zero)).ToArray();
			UnityEngine.Object.Destroy(more[0].gameObject);
			more[1].maxParticles = 7;
			// more[0] is destroyed and more[1] is changed, so this frame reallocates and drops the
			// destroyed emitter. The removal then leaves the others in order.
			Play(1);
			fluid.RemoveEmitter(more[1]);
			Assert.Equal(new[] { first, more[2], more[3], more[4] }, fluid.emitters);
			UnityEngine.Object.Destroy(more[2].gameObject);
			// more[2] is destroyed too. Removing two other emitters drops it as well, leaving only
			// more[4].
			fluid.RemoveEmitter(first);
			fluid.RemoveEmitter(more[3]);
			Assert.Equal(new[] { more[4] }, fluid.emitters);
		}
	}
}
