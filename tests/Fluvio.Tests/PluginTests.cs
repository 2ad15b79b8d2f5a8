/*
 * Checks the parts attached to a fluid. An attractor pulls or pushes particles, and plugins are
 * added, found, started, stopped and removed. A particle renderer copies particles to a
 * ParticleSystem and can read velocities back. Materials pass through the fluid to its Renderer.
 * Fluids are built and played through the inherited Scene helpers, and each test reads its result
 * off the live particles or the attached components.
 */
using System;
using System.Linq;
using UnityEngine;
using BrireTix.Fluvio;
using BrireTix.Fluvio.Attractors;
using BrireTix.Fluvio.Plugins;
using Xunit;

namespace Fluvio.Tests
{
	public class PluginTests : Scene
	{
		/// <summary>
		/// Places eight particles on a ring of radius 1.2 in the XZ plane, 45 degrees apart, with
		/// gravity off. It then adds an attractor of radius 2 and the given strength and returns
		/// the particles' mean distance from the origin after 50 frames.
		/// </summary>
		private static float MeanDistanceAfterFrames(float strength, out FluidAttractor attractor)
		{
			var fluid = NewFluid(size: 6f);
			fluid.useGravity = false;
			var emitter = NewEmitter(fluid, 8, 0f, Vector3.zero);
			Play(1);
			for (int i = 0; i < 8; i++)
			{
				// The emitter's rate is 0, so these eight spawns are the only particles and fill
				// its maximum of 8.
				fluid.SpawnParticle(emitter, new Vector3((float)Math.Cos(i * Math.PI / 4), 0f, (float)Math.Sin(i * Math.PI / 4)) * 1.2f, Vector3.zero);
			}
			attractor = new GameObject("Attractor").AddComponent<FluidAttractor>();
			attractor.radius = 2f;
			attractor.strength = strength;
			fluid.AddAttractor(attractor);
			Play(50);
			return Live(fluid).Average(p => p._position.magnitude);
		}

		[Fact]
		public void AttractorPullsOrPushesUntilRemoved()
		{
			FluidAttractor attractor;
			// A pull draws the ring in below 1.2 and a push sends it out above. The attractor from
			// the second run is kept for the rest of the test.
			Assert.InRange(MeanDistanceAfterFrames(10f, out attractor), 1f, 1.19f);
			Assert.InRange(MeanDistanceAfterFrames(-10f, out attractor), 1.21f, 1.4f);

			Fluid fluid = attractor.fluid;
			Assert.Throws<ArgumentException>(() => fluid.AddAttractor(attractor));
			fluid.RemoveAttractor(attractor);
			Assert.Null(attractor.fluid);
			Play(10);
			float before = Live(fluid).Average(p => p._position.magnitude);
			Play(50);
			// Once the attractor is removed and 10 frames have passed, the mean distance holds
			// within 0.001 over 50 more frames.
			Assert.InRange(Live(fluid).Average(p => p._position.magnitude) - before, -0.001f, 0.001f);
		}

		[Fact]
		public void PluginsAreFoundStartedAndStopped()
		{
			var fluid = NewFluid();
			var renderer = fluid.gameObject.AddComponent<FluidParticleRenderer>();
			var plugin = fluid.gameObject.AddComponent<FluidPlugin>();
			fluid.AddPlugin(renderer);
			fluid.AddPlugin(plugin);

			Assert.Equal(2, fluid.pluginCount);
			Assert.Equal(new FluidPlugin[] { renderer, plugin }, fluid.plugins);
			// A one-slot array takes one plugin, and the number copied is returned.
			Assert.Equal(1, fluid.GetPlugins(new FluidPlugin[1]));
			Assert.Same(renderer, fluid.GetPlugin<FluidParticleRenderer>());
			Assert.Equal(new[] { renderer }, fluid.GetPlugins<FluidParticleRenderer>());
			fluid.StopPlugin(renderer);
			Assert.False(renderer.enabled);
			fluid.StartPlugin(renderer);
			Assert.True(renderer.enabled);
			fluid.StopAllPlugins();
			Assert.False(renderer.enabled || plugin.enabled);
			fluid.StartAllPlugins();
			Assert.True(renderer.enabled && plugin.enabled);
			// A second FluidParticleRenderer on the same fluid throws InvalidOperationException.
			// Adding the same plugin twice throws ArgumentException.
			Assert.Throws<InvalidOperationException>(() => fluid.AddPlugin(fluid.gameObject.AddComponent<FluidParticleRenderer>()));
			Assert.Throws<ArgumentException>(() => fluid.AddPlugin(plugin));

			fluid.RemovePlugin(plugin);
			Assert.Null(plugin.fluid);
			Assert.Equal(1, fluid.pluginCount);

			var more = Enumerable.Range(0, 3).Select(i => new GameObject("Plugin").AddComponent<FluidPlugin>()).ToArray();
			Array.ForEach(more, p => fluid.AddPlugin(p));
			// more[0] is destroyed before the removals, which drop it along with the two plugins
			// removed.
			UnityEngine.Object.Destroy(more[0].gameObject);
			fluid.RemovePlugin(renderer);
			fluid.RemovePlugin(more[1]);
			Assert.Equal(new[] { more[2] }, fluid.plugins);
		}

		[Fact]
		public void RendererShowsTheLiveParticles()
		{
			var fluid = NewFluid();
			var particleSystem = fluid.gameObject.AddComponent<ParticleSystem>();
			var renderer = fluid.gameObject.AddComponent<FluidParticleRenderer>();
			fluid.AddPlugin(renderer);
			var emitter = NewEmitter(fluid, 20, 100f, Vector3.zero);
			Play(3);

			var shown = new ParticleSystem.Particle[20];
			// Three frames at rate 100 give six particles, shown in the fluid's order at the same
			// positions.
			Assert.Equal(6, particleSystem.GetParticles(shown));
			Assert.Equal(Live(fluid).Select(p => p._position), shown.Take(6).Select(p => p.position));

			fluid.StopPlugin(renderer);
			Play(1);
			// While the renderer is stopped, the shown particle count stays at 6 through the
			// frame.
			Assert.Equal(6, particleSystem.particleCount);

			fluid.StartPlugin(renderer);
			// With external forces on, a velocity written into the ParticleSystem reaches the
			// fluid. Gravity and emission are off, so nothing else changes the first particle's
			// velocity before OnPreSolve reads it.
			renderer.useExternalForces = true;
			fluid.useGravity = false;
			emitter.emissionRate = 0f;
			Play(1);
			int count = particleSystem.GetParticles(shown);
			shown[0].velocity = new Vector3(3f, 0f, 0f);
			particleSystem.SetParticles(shown, count);
			Vector3 velocity = Vector3.zero;
			fluid.OnPreSolve += timeStep => velocity = Live(fluid)[0]._velocity;
			Play(1);
			Assert.Equal(new Vector3(3f, 0f, 0f), velocity);
		}

		[Fact]
		public void MaterialsGoThroughTheRenderer()
		{
			var fluid = NewFluid();
			var renderer = fluid.gameObject.AddComponent<Renderer>();
			var material = new Material("shader");
			var materials = new[] { material, new Material("other") };
			fluid.gameObject.AddComponent<ParticleSystem>();
			renderer.material = material;
			// The fluid's material is read through the Renderer on its GameObject.
			Assert.Same(material, fluid.material);

			fluid.AddPlugin(fluid.gameObject.AddComponent<FluidParticleRenderer>());
			fluid.sharedMaterials = materials;
			Assert.Same(materials, fluid.sharedMaterials);
			// Setting the fluid's materials puts the same array on the Renderer.
			Assert.Same(materials, renderer.sharedMaterials);

			var bare = NewFluid("Bare");
			Material found = material;
			// A fluid with no particle renderer logs an error, and its material reads as null.
			Assert.Contains("No particle renderer found", ErrorsOf(() => found = bare.material));
			Assert.Null(found);
		}
	}
}
