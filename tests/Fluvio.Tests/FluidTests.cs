/*
 * Checks the fluid's own settings and lookups. Broad-phase settings reset the fluid and refile its
 * particles, and particle settings carry through to every particle. Fluids can be found by name,
 * and debug drawing reports how many particles it drew. Each fluid and emitter is built and played
 * through the inherited Scene helpers.
 */
using System.Linq;
using UnityEngine;
using BrireTix.Fluvio;
using Xunit;

namespace Fluvio.Tests
{
	public class FluidTests : Scene
	{
		[Fact]
		public void BroadPhaseSettingsResetAndRefile()
		{
			var fluid = NewFluid();
			var emitter = NewEmitter(fluid, 150, 100f, Vector3.zero);
			Play(5);
			int resets = 0;
			fluid.OnResetObject += f => { resets++; Assert.Same(fluid, f); };

			// Setting the broad-phase size raises one reset, which empties the fluid and clears
			// the emitter's count.
			fluid.broadPhaseSize = 8f;
			Assert.Equal(1, resets);
			Assert.Equal(0, fluid.activeParticleCount);
			Assert.Equal(0, emitter._particleCount);
			emitter.emissionRate = 0f;
			int id = fluid.SpawnParticle(emitter, new Vector3(0f, 3.5f, 0f), Vector3.zero).Value._proxyID;
			Play(1);
			Assert.Contains(id, Query(fluid._broadPhase, new Vector3(0f, 3.5f, 0f)));
			// The spawned particle is found from y 3.5 but not from 1.9, which is 1.6 below it.
			Assert.DoesNotContain(id, Query(fluid._broadPhase, new Vector3(0f, 1.9f, 0f)));

			fluid.broadPhaseOffset = new Vector3(0f, 1f, 0f);
			fluid.smoothingDistance = 0.5f;
			fluid.ResetObject();
			// The offset, the smoothing distance and the explicit ResetObject each add one reset:
			// 1 + 3 = 4.
			Assert.Equal(4, resets);
		}

		[Fact]
		public void ParticleSettingsFollowThrough()
		{
			var fluid = NewFluid();
			NewEmitter(fluid, 5, 0f, Vector3.zero);
			Play(1);
			fluid.maxInteractions = 7;
			// A maximum of 0 is ignored: the value stays 7, and each particle's neighbour array is
			// sized to it.
			fluid.maxInteractions = 0;
			Assert.Equal(7, fluid.maxInteractions);
			Assert.All(fluid.particles, p => Assert.Equal(7, p._neighbors.Length));

			fluid.particleMass = 2f;
			// The inverse mass follows the mass: 1 / 2 = 0.5.
			Assert.Equal(0.5f, fluid._invMass);

			Physics.IgnoreLayerCollision(3, 8);
			fluid.layer = 3;
			Physics.IgnoreLayerCollision(3, 8, false);
			// The mask is taken when the layer is set, so layer 8 stays out even after collisions
			// with it are restored.
			Assert.Equal(~(1 << 8), fluid._layerMask);
		}

		[Fact]
		public void FluidsAreFoundByName()
		{
			var first = NewFluid("Water");
			var second = NewFluid("Water");
			var oil = NewFluid("Oil");
			Assert.Same(oil, Fluid.Find("Oil"));
			// FindAll returns matches in creation order. A destroyed fluid is no longer found or
			// counted.
			Assert.Equal(new[] { first, second }, Fluid.FindAll("Water"));
			Assert.Equal(3, Fluid.All().Length);

			Object.Destroy(oil.gameObject);
			Assert.Null(Fluid.Find("Oil"));
			Assert.Equal(2, Fluid.All().Length);
		}

		[Fact]
		public void DebugDrawingCountsTheDrawnParticles()
		{
			var fluid = NewFluid();
			NewEmitter(fluid, 6, 100f, Vector3.zero);
			Play(5);
			var camera = new GameObject("Camera").AddComponent<Camera>();
			Assert.Equal(6, fluid.DrawDebug(camera));
			Host.DrawGizmos();

			fluid._broadPhase = null;
			// With all six particles drawn, DrawDebug returns 6. Without a broad phase it returns
			// -1.
			Assert.Equal(-1, fluid.DrawDebug(camera));
		}
	}
}
