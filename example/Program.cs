// The start: the library is loaded by the Unity engine, which can't be had here, so this program
// does the host's part through the stand-in engine (stubs/UnityEngine): it builds a small scene
// and plays it.
// Usage: dotnet run --project example [preset.fld] [frames]
using System;
using System.IO;
using UnityEngine;
using BrireTix.Fluvio;
using BrireTix.Fluvio.Emitters;
using BrireTix.Fluvio.Attractors;
using BrireTix.Fluvio.Plugins;

public static class Program
{
	public static int Main(string[] args)
	{
		var fluidObject = new GameObject("Fluid");
		var fluid = fluidObject.AddComponent<Fluid>();
		fluidObject.AddComponent<ParticleSystem>();
		fluidObject.AddComponent<Renderer>();
		fluid.AddPlugin(fluidObject.AddComponent<FluidParticleRenderer>());
		fluid.broadPhaseSize = 4f;
		if (args.Length > 0)
		{
			FluvioSerialization.Deserialize(fluid, File.ReadAllText(args[0]));
		}

		var emitterObject = new GameObject("Emitter");
		emitterObject.transform.position = new Vector3(0f, 1f, 0f);
		var emitter = emitterObject.AddComponent<FluidEmitter>();
		emitter.maxParticles = 200;
		fluid.AddEmitter(emitter);

		var attractorObject = new GameObject("Attractor");
		attractorObject.transform.position = new Vector3(1f, -1.5f, 0f);
		fluid.AddAttractor(attractorObject.AddComponent<FluidAttractor>());

		int frames = args.Length > 1 ? int.Parse(args[1]) : 300;
		for (int frame = 1; frame <= frames; frame++)
		{
			Host.PlayFrame(0.02f);
			if (frame % 50 == 0 || frame == frames)
			{
				Console.WriteLine("frame " + frame + ": " + fluid.activeParticleCount + " particles, bounds " + fluid.GetFluidBounds());
			}
		}
		Console.WriteLine(FluvioSerialization.Serialize(fluid));
		return 0;
	}
}
