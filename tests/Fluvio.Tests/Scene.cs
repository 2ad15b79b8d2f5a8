using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using BrireTix.Fluvio;
using BrireTix.Fluvio.Emitters;
using BrireTix.Fluvio.ObjectModel;
using Xunit;

// The stand-in engine keeps static state (time, the scene's objects).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fluvio.Tests
{
	/// <summary>
	/// Builds scenes through the stand-in host and clears them after each test.
	/// </summary>
	public abstract class Scene : IDisposable
	{
		protected static Fluid NewFluid(string name = "Fluid", float size = 4f)
		{
			var fluid = new GameObject(name).AddComponent<Fluid>();
			fluid.broadPhaseSize = size;
			return fluid;
		}

		protected static FluidEmitter NewEmitter(Fluid fluid, int maxParticles, float rate, Vector3 position)
		{
			var gameObject = new GameObject("Emitter");
			gameObject.transform.position = position;
			var emitter = gameObject.AddComponent<FluidEmitter>();
			emitter.maxParticles = maxParticles;
			emitter.emissionRate = rate;
			fluid.AddEmitter(emitter);
			return emitter;
		}

		protected static void Play(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Host.PlayFrame(0.02f);
			}
		}

		protected static FluidParticle[] Live(Fluid fluid)
		{
			return fluid.particles.Where(p => p.enabled).ToArray();
		}

		/// <summary>
		/// The proxies a broad phase query around the position reports.
		/// </summary>
		protected static List<int> Query(IFluidBroadPhase broadPhase, Vector3 position)
		{
			var found = new Found();
			broadPhase.Query(found, ref position, 0f);
			return found.ids;
		}

		private sealed class Found : IFluidTreeQueryCallback
		{
			public readonly List<int> ids = new List<int>();

			public bool FluidTreeQueryCallback(int proxyID)
			{
				ids.Add(proxyID);
				return true;
			}
		}

		/// <summary>
		/// What the action logs as errors.
		/// </summary>
		protected static string ErrorsOf(Action action)
		{
			var error = new StringWriter();
			TextWriter standardError = Console.Error;
			Console.SetError(error);
			try
			{
				action();
			}
			finally
			{
				Console.SetError(standardError);
			}
			return error.ToString();
		}

		public void Dispose()
		{
			foreach (Transform transform in UnityEngine.Object.FindSceneObjectsOfType(typeof(Transform)))
			{
				UnityEngine.Object.Destroy(transform.gameObject);
			}
		}
	}
}
