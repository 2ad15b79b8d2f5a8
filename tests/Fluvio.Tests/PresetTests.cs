/*
 * Checks the JSON presets of fluids and their parts. Preset builds a fluid with settings unlike
 * the defaults and serializes it. The tests read the header fields and flattened settings in that
 * text, load it into other objects and compare the results. Presets with a newer format version or
 * another file type must be refused, while an older version loads. LoggedWhileLoading returns what
 * ErrorsOf yields while a preset loads, so each refusal is checked by its text.
 */
using System;
using UnityEngine;
using BrireTix.Fluvio;
using BrireTix.Fluvio.Attractors;
using BrireTix.Fluvio.Emitters;
using BrireTix.Fluvio.Plugins;
using Xunit;

namespace Fluvio.Tests
{
	public class PresetTests : Scene
	{
		private static string Preset()
		{
			var fluid = NewFluid("Saved");
			// Sets three kinds of setting, a float, a vector and an enum, each away from its
			// default.
			fluid.viscosity = 12.345678f;
			fluid.broadPhaseOffset = new Vector3(1f, -2.5f, 0.1f);
			fluid.dimensions = FluidAxes.XZ;
			return FluvioSerialization.Serialize(fluid);
		}

		private static string LoggedWhileLoading(FluvioBase target, string json)
		{
			return ErrorsOf(() => FluvioSerialization.Deserialize(target, json));
		}

		[Fact]
		public void FluidPresetCarriesItsSettings()
		{
			string json = Preset();
			Assert.Contains("\"fileFormatVersion\":\"1.0.0\"", json);
			Assert.Contains("\"generator\":\"Fluvio\"", json);
			Assert.Contains("\"generatorVersion\":\"" + VersionInfo.version + "\"", json);
			Assert.Contains("\"fileType\":\"fld\"", json);
			// A vector is written as one entry per component, and an enum by its name.
			Assert.Contains("\"m_BroadPhaseOffset.y\":-2.5", json);
			Assert.Contains("\"m_Dimensions\":\"XZ\"", json);

			var loaded = NewFluid("Loaded");
			FluvioSerialization.Deserialize(loaded, json);
			Assert.Equal(12.345678f, loaded.viscosity);
			Assert.Equal(new Vector3(1f, -2.5f, 0.1f), loaded.broadPhaseOffset);
			Assert.Equal(FluidAxes.XZ, loaded.dimensions);
			// Saving the loaded fluid gives the same text even though its name differs ("Saved"
			// against "Loaded"), so the name is not part of the preset.
			Assert.Equal(json, FluvioSerialization.Serialize(loaded));
		}

		[Fact]
		public void ComponentPresetsRoundTrip()
		{
			var emitter = new GameObject("E").AddComponent<FluidEmitter>();
			emitter.maxParticles = 33;
			emitter.initialVelocity = new Vector3(0f, -1f, 0f);
			var attractor = new GameObject("A").AddComponent<FluidAttractor>();
			attractor.strength = -4f;
			var renderer = new GameObject("R").AddComponent<FluidParticleRenderer>();
			renderer.useExternalForces = true;

			var emitterCopy = new GameObject("E2").AddComponent<FluidEmitter>();
			var attractorCopy = new GameObject("A2").AddComponent<FluidAttractor>();
			var rendererCopy = new GameObject("R2").AddComponent<FluidParticleRenderer>();
			FluvioSerialization.Deserialize(emitterCopy, FluvioSerialization.Serialize(emitter));
			FluvioSerialization.Deserialize(attractorCopy, FluvioSerialization.Serialize(attractor));
			FluvioSerialization.Deserialize(rendererCopy, FluvioSerialization.Serialize(renderer));

			Assert.Equal(33, emitterCopy.maxParticles);
			Assert.Equal(new Vector3(0f, -1f, 0f), emitterCopy.initialVelocity);
			Assert.Equal(-4f, attractorCopy.strength);
			Assert.True(rendererCopy.useExternalForces);
			// A fluid's extension, fld, is also the fileType its preset carries.
			Assert.Equal("efld", FluvioSerialization.GetExtension(emitter));
			Assert.Equal("afld", FluvioSerialization.GetExtension(attractor));
			Assert.Equal("pfld", FluvioSerialization.GetExtension(renderer));
			Assert.Equal("fld", FluvioSerialization.GetExtension(NewFluid()));
		}

		[Fact]
		public void NewerOrForeignPresetsAreRefused()
		{
			string json = Preset();
			foreach (string newer in new[] { "1.0.1", "1.1.0" })
			{
				var fluid = NewFluid();
				// Both a higher patch and a higher minor version are refused with a message about
				// a newer file, and the viscosity stays at its default of 50.
				Assert.Contains("newer", LoggedWhileLoading(fluid, json.Replace("\"1.0.0\"", "\"" + newer + "\"")));
				Assert.Equal(50f, fluid.viscosity);
			}
			var foreign = NewFluid();
			// A fluid preset with its fileType changed is refused as the wrong format, and so is a
			// fluid preset loaded into an emitter.
			Assert.Contains("Wrong file format", LoggedWhileLoading(foreign, json.Replace("\"fld\"", "\"efld\"")));
			Assert.Equal(50f, foreign.viscosity);
			var emitter = new GameObject("E").AddComponent<FluidEmitter>();
			Assert.Contains("Wrong file format", LoggedWhileLoading(emitter, json));

			var older = NewFluid();
			// An older version loads with no error logged and applies its settings.
			Assert.Equal("", LoggedWhileLoading(older, json.Replace("\"1.0.0\"", "\"0.9.5\"")));
			Assert.Equal(12.345678f, older.viscosity);
		}
	}
}
