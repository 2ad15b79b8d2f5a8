using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BrireTix.FluvioInternal;
using BrireTix.Fluvio.Plugins;
using BrireTix.Fluvio.Emitters;
using BrireTix.Fluvio.Solvers;
using BrireTix.Fluvio.Attractors;
using BrireTix.Fluvio.BroadPhase;
using BrireTix.Fluvio.ObjectModel;

namespace BrireTix.Fluvio
{
	[FluvioDocumentationName("BrireTix.Fluvio.Fluid")]
	[AddComponentMenu("Fluvio/Main/Fluid")]
	/// <summary>
	/// A behaviour that controls particle spawning and fluid simulation.
	/// </summary>
	public sealed class Fluid : FluvioBase, IResettable
	{
		private List<FluidEmitter> m_Emitters = new List<FluidEmitter>();
		private List<FluidAttractor> m_Attractors = new List<FluidAttractor>();
		private List<FluidPlugin> m_Plugins = new List<FluidPlugin>();
		
		/// <summary>
		/// Occurs when resetting the fluid. This event triggers when the BroadPhase index is dirty or an emitter or attractor is modified.
		///
		/// <see cref="BrireTix.Fluvio.Fluid.ResetObject" />
		/// </summary>
		public event ResetDelegate OnResetObject
		{
			add 
			{
				OnResetObject_INTERNAL += value;
			}
			remove 
			{
				OnResetObject_INTERNAL -= value;
			}
		}
		private ResetDelegate OnResetObject_INTERNAL;
		
		/// <summary>
		/// Occurs prior to the simulation.
		/// </summary>
		public event SolverDelegate OnPreSolve
		{
			add 
			{
				OnPreSolve_INTERNAL += value;
			}
			remove 
			{
				OnPreSolve_INTERNAL -= value;
			}
		}
		private SolverDelegate OnPreSolve_INTERNAL;
		
		/// <summary>
		/// Occurs after the simulation.
		/// </summary>
		public event SolverDelegate OnPostSolve
		{
			add 
			{
				OnPostSolve_INTERNAL += value;
			}
			remove 
			{
				OnPostSolve_INTERNAL -= value;
			}
		}
		private SolverDelegate OnPostSolve_INTERNAL;
		
		/// <summary>
		/// Occurs after a particle allocation. This event triggers when the particle count has been adjusted. (For example, a particle allocation).
		///
		/// <see cref="BrireTix.Fluvio.Fluid.particles" />
		/// </summary>
		public event AllocationDelegate OnAllocation
		{
			add 
			{
				OnAllocation_INTERNAL += value;
			}
			remove 
			{
				OnAllocation_INTERNAL -= value;
			}
		}
		private AllocationDelegate OnAllocation_INTERNAL;
		
		/// <summary>
		/// Occurs when a new particle is emitted. 
		///
		/// This event also triggers when a particle already exists within the particle pool and the emitter simply re-adds it to the current simulation.
		///
		/// <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" />
		/// <see cref="BrireTix.Fluvio.Emitters.FluidEmitter.maxParticles" />
		/// </summary>
		public event FluidEmissionCallback OnFluidEmission
		{
			add 
			{
				// Only emitters present at subscription time get the handler; emitters added later
				// do not receive earlier subscriptions.
				foreach (var emitter in m_Emitters)
				{
					emitter.OnFluidEmission += value;
				}
			}
			remove 
			{
				foreach (var emitter in m_Emitters)
				{
					emitter.OnFluidEmission -= value;
				}
			}
		}

		[SerializeField]
		private bool m_GraphicsAcceleration = false;
		[SerializeField] 
		private FluidAxes m_Dimensions = FluidAxes.Three;

		internal IFluidBroadPhase _broadPhase;
		internal IFluidSolver _solver;
		
		internal double _broadPhaseTime = 0f;
		internal double _neighborSearchTime = 0f;
		internal double _densityAndPressureTime = 0f;
		internal double _sphTime = 0f;
		internal double _integrationTime = 0f;
		
		[SerializeField]
		internal bool _editorOptimization = true;
		[SerializeField]
		internal int _editorDownsample = 2;
		[SerializeField] 
		private bool m_UseGravity = true;

		[HideInInspector]
		[SerializeField] 
		internal int _layerMask = int.MaxValue;
		
		// Broadphase
		[SerializeField] 
		private FluidBroadPhaseType m_BroadPhaseType = FluidBroadPhaseType.IndexGrid;
		[SerializeField] 
		private float m_BroadPhaseSize									= 50.0f;
		[SerializeField] 
		private Vector3 m_BroadPhaseOffset							= Vector3.zero;
		[SerializeField] 
		private float m_ParticleSkinWidth								= 0.1f;
		[SerializeField] 
		private float m_SmoothingDistance								= 38.125f * 0.05f * 0.2f;
		[SerializeField] 
		private int m_MaxInteractions 								= 100;
		
		// Particle and fluid
		[SerializeField] 
		private float m_ParticleMass									= 7.625f;
		[SerializeField] 
		private float m_InitialDensity								= 100f;
		[SerializeField] 
		private float m_MinimumDensity								= 50f;
		[SerializeField] 
		private float m_Viscosity 										= 50.0f;
		[SerializeField] 
		private float m_GasConstant										= 0.1f;
		[SerializeField] 
		private Vector3 m_InteractiveForce							= Vector3.zero;
		[SerializeField] 
		private float m_Damping										= 0.1f;
		[SerializeField] 
		private float m_VelocityLimit									= 5;
		[SerializeField] 
		private float m_VelocityDampen								= 0.5f;
		[SerializeField] 
		private int m_SolverIterationCount							= 2;
		
		internal float _invMass;
		private FluidParticleRenderer m_ParticleRenderer;
		internal List<FluidParticle> _particles = new List<FluidParticle>();
		private int m_ParticleCount = 0;
		private int m_Ptr = 0;
		private bool m_ShouldAllocateParticles = true;
		
		/// <summary>
		/// Gets all the emitters for this fluid.
		///
		/// <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" />
		/// </summary>
		/// <value>
		/// The emitters.
		/// </value>
		public FluidEmitter[] emitters
		{
			get
			{
				var emitterList = new FluidEmitter[m_Emitters.Count];
				GetEmitters(emitterList);
				return emitterList;
			}
		}

		/// <summary>
		/// Gets a copy of the particles in this fluid.
		///
		/// You can utilize <see cref="BrireTix.Fluvio.Fluid.SetParticles" /> or <see cref="BrireTix.Fluvio.Fluid.SetParticle" /> to reinsert an updated copy back into the fluid.
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticles" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticle" />
		/// </summary>
		/// <value>
		/// The particles.
		/// </value>
		public FluidParticle[] particles
		{
			get
			{
				var particleList = new FluidParticle[_particles.Count];
				GetParticles(particleList);
				return particleList;
			}
		}

		/// <summary>
		/// Gets all the plugins for this fluid.
		///
		/// <see cref="BrireTix.Fluvio.Plugins" />
		/// </summary>
		/// <value>
		/// The plugins.
		/// </value>
		public FluidPlugin[] plugins
		{
			get
			{
				var fluidPluginArray = new FluidPlugin[m_Plugins.Count];
				GetPlugins(fluidPluginArray);
				return fluidPluginArray;
			}
		}

		/// <summary>
		/// Enables or disables the solver. 
		///
		/// This can be used, for example, as a scene management tool to limit processing for fluids that don't already exist within a scene.
		/// </summary>
		/// <value>
		/// <c>true</c> if solver is enabled; otherwise, <c>false</c>.
		/// </value>
		public bool solverEnabled
		{
			get
			{
				return _solver.enabled;
			}
			set
			{
				_solver.enabled = value;
			}
		}

		/// <summary>
		/// Gets the particle count (both active and inactive particles)
		///
		/// <see cref="BrireTix.Fluvio.Fluid.activeParticleCount" />
		/// </summary>
		/// <value>
		/// The particle count.
		/// </value>
		public int particleCount
		{
			get
			{
				return _particles.Count;
			}
		}

		/// <summary>
		/// Gets the active particle count.
		///
		/// This is the sum of all of the emitters <see cref="BrireTix.Fluvio.Emitters.FluidEmitter.particleCount" />
		///
		/// <see cref="BrireTix.Fluvio.Fluid.particleCount" />
		/// </summary>
		/// <value>
		/// The active particle count.
		/// </value>
		public int activeParticleCount
		{
			get
			{
				return m_ParticleCount;
			}
		}

		/// <summary>
		/// Gets the emitter count.
		///
		/// <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" />
		/// </summary>
		/// <value>
		/// The emitter count.
		/// </value>
		public int emitterCount
		{
			get
			{
				return m_Emitters.Count;
			}
		}

		/// <summary>
		/// Gets the plugins count.
		///
		/// <see cref="BrireTix.Fluvio.Plugins" />
		/// </summary>
		/// <value>
		/// The plugin count.
		/// </value>
		public int pluginCount
		{
			get
			{
				return m_Plugins.Count;
			}
		}

		/// <summary>
		/// Adds an emitter to this fluid's update loop.
		///
		/// <para>This also pre-allocates the particles for later runtime.</para>
		///
		/// <para><b>Note: </b> This is an expensive operation. <see cref="BrireTix.Fluvio.Emitters.ParticleSpawnType"/></para>
		///
		/// <see cref="BrireTix.Fluvio.Emitters" />
		/// <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemoveEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetEmitters(BrireTix.Fluvio.Emitters.FluidEmitter[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetEmitters(ref BrireTix.Fluvio.Emitters.FluidEmitter[])" />
		/// </summary>
		/// <param name="emitter">Emitter.</param>
		public int AddEmitter(FluidEmitter emitter)
		{
			// An emitter already attached to this fluid is rejected, so the list cannot hold it
			// twice.
			if (emitter == null || emitter.fluid == this)
			{
				throw new ArgumentException("Emitter is null or already added to the fluid.");
			}
			emitter._emitterID = AddEmitter_INTERNAL_CALL(emitter);
			emitter.fluid = this;
			return emitter._emitterID;
		}

		/// <summary>
		/// Removes an emitter from this fluid's update loop.
		///
		/// <see cref="BrireTix.Fluvio.Emitters" />
		/// <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetEmitters(BrireTix.Fluvio.Emitters.FluidEmitter[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetEmitters(ref BrireTix.Fluvio.Emitters.FluidEmitter[])" />
		/// </summary>
		/// <param name="emitter">Emitter.</param>
		public void RemoveEmitter(FluidEmitter emitter)
		{
			if (emitter == null || emitter.fluid != this)
			{
				throw new ArgumentException("Emitter is null or not added to the fluid.");
			}
			RemoveEmitter_INTERNAL_CALL(emitter);
			emitter.fluid = null;
		}

		/// <summary>
		/// Adds an attractor to this fluid's update loop.
		///
		/// <see cref="BrireTix.Fluvio.Attractors.FluidAttractor" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemoveAttractor" />
		/// </summary>
		/// <param name="attractor">Attractor.</param>
		public int AddAttractor(FluidAttractor attractor)
		{
			if (attractor == null || attractor.fluid == this)
			{
				throw new ArgumentException("Attractor is null or already added to the fluid.");
			}
			attractor._attractorID = AddAttractor_INTERNAL_CALL(attractor);
			attractor.fluid = this;
			return attractor._attractorID;
		}

		/// <summary>
		/// Removes an attractor from this fluid's update loop.
		///
		/// <see cref="BrireTix.Fluvio.Attractors.FluidAttractor" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddAttractor" />
		/// </summary>
		/// <param name="attractor">Attractor.</param>
		public void RemoveAttractor(FluidAttractor attractor)
		{
			if (attractor == null || attractor.fluid != this)
			{
				throw new ArgumentException("Attractor is null or not added to the fluid.");
			}
			RemoveAttractor_INTERNAL_CALL(attractor);
			attractor.fluid = null;
		}

		/// <summary>
		/// Adds a plugin to this fluid.
		///
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemovePlugin" />
		/// </summary>
		/// <param name="plugin">Plugin.</param>
		public int AddPlugin(FluidPlugin plugin)
		{
			if (plugin == null || plugin.fluid == this)
			{
				throw new ArgumentException("Plugin is null or already added to the fluid.");
			}
			plugin._pluginID = AddPlugin_INTERNAL_CALL(plugin);
			plugin.fluid = this;
			return plugin._pluginID;
		}

		/// <summary>
		/// Removes a plugin from this fluid.
		///
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddPlugin" />
		/// </summary>
		/// <param name="plugin">Plugin.</param>
		public void RemovePlugin(FluidPlugin plugin)
		{
			if (plugin == null || plugin.fluid != this)
			{
				throw new ArgumentException("Plugin is null or not added to the fluid.");
			}
			RemovePlugin_INTERNAL_CALL(plugin);
			plugin.fluid = null;
		}

		/// <summary>
		/// Gets the number of total current <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" />(s) and copies them to a <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" /> array.
		///
		/// You can use this together with the AddEmitter and RemoveEmitter methods to manipulate emitting for runtime surface tensions within a fluid, ranging from fog, to waterfalls, to blood spurting out.
		///
		/// <para>
		/// <b>Note:</b> this will possibly resize the array.
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemoveEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.emitters" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetEmitters" />
		/// </summary>
		/// <param name="emitters">Emitters.</param>
		public void GetEmitters(ref FluidEmitter[] emitters)
		{
			Array.Resize(ref emitters, m_Emitters.Count);
			GetEmitters(emitters);
		}

		/// <summary>
		/// Gets all of the current <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" />(s) and copies them to a <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" /> array.
		///
		/// You can use this together with the AddEmitter and RemoveEmitter methods to manipulate emitting for runtime surface tensions within a fluid, ranging from fog, to waterfalls, to blood spurting out.
		///
		/// <para>
		/// <b>Note:</b> this is an expensive call.
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Emitters.FluidEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemoveEmitter" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetEmitters(ref BrireTix.Fluvio.Emitters.FluidEmitter[])" />
		/// </summary>
		/// <param name="emitters">Emitters.</param>
		public int GetEmitters(FluidEmitter[] emitters)
		{
			if (emitters == null)
			{
				throw new ArgumentNullException("emitters");
			}
			// Copies at most the array's length, so a shorter array gets the first entries only;
			// the return value is how many were copied.
			int count = Mathf.Min(m_Emitters.Count, emitters.Length);
			for (int i = 0; i < count; i++)
			{
				emitters[i] = m_Emitters[i];
			}
			return count;
		}

		/// <summary>
		/// Gets the number of total current <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />(s) and copies them to a <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" /> array.
		///
		/// You can use this together with the AddPlugin and RemovePlugin methods to manipulate runtime plugin additions for your fluid and simulation.
		///
		/// <para>
		/// <b>Note:</b> this will possibly resize the array.
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemovePlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.plugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopAllPlugins" />
		/// </summary>
		/// <param name="plugins">Plugins.</param>
		public void GetPlugins(ref FluidPlugin[] plugins)
		{
			Array.Resize(ref plugins, m_Plugins.Count);
			GetPlugins(plugins);
		}

		/// <summary>
		/// Gets all of the current <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />(s) and copies them to a <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" /> array.
		///
		/// You can use this together with the AddPlugin and RemovePlugin methods to manipulate runtime plugin additions for your fluid and simulation.
		///
		/// <para>
		/// <b>Note:</b> this is an expensive call.
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemovePlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins(ref BrireTix.Fluvio.Plugins.FluidPlugin[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.plugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopAllPlugins" />
		/// </summary>
		/// <param name="plugins">Plugins.</param>
		public int GetPlugins(FluidPlugin[] plugins)
		{
			if (plugins == null)
			{
				throw new ArgumentNullException("plugins");
			}
			int count = Mathf.Min(m_Plugins.Count, plugins.Length);
			for (int i = 0; i < count; i++)
			{
				plugins[i] = m_Plugins[i];
			}
			return count;
		}

		/// <summary>
		/// Gets the number of total <see cref="BrireTix.Fluvio.FluidParticle" />(s) and copies them to a <see cref="BrireTix.Fluvio.FluidParticle" /> array.
		///
		/// <para>
		/// <b>Note:</b> this will possibly resize the array.
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.FluidParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticles(BrireTix.Fluvio.FluidParticle[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.SetParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.SetParticles" />
		/// <see cref="BrireTix.Fluvio.Fluid.particles" />
		/// </summary>
		/// <param name="particles">Particles.</param>
		public void GetParticles(ref FluidParticle[] particles)
		{
			Array.Resize(ref particles, _particles.Count);
			GetParticles(particles);
		}

		/// <summary>
		/// Gets all of the total <see cref="BrireTix.Fluvio.FluidParticle" />(s) and copies them to a <see cref="BrireTix.Fluvio.FluidParticle" /> array.
		///
		/// <para>
		/// <b>Note:</b> this is an expensive call.
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.FluidParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticles(ref BrireTix.Fluvio.FluidParticle[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.SetParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.SetParticles" />
		/// <see cref="BrireTix.Fluvio.Fluid.particles" />
		/// </summary>
		/// <param name="particles">Particles.</param>
		public int GetParticles(FluidParticle[] particles)
		{
			// A null array throws from particles.Length; unlike GetEmitters, there is no explicit
			// null check here.
			int count = Mathf.Min(_particles.Count, particles.Length);
			for (int i = 0; i < count; i++)
			{
				particles[i] = _particles[i];
			}
			return count;
		}

		/// <summary>
		/// Gets a single particle by its ID and returns it as a <see cref="BrireTix.Fluvio.FluidParticle" />.
		///
		/// <para>Note that you can't modify the variable directly. You can utilize <see cref="BrireTix.Fluvio.Fluid.SetParticle" /> or <see cref="BrireTix.Fluvio.Fluid.SetParticles" /> to reinsert an updated copy back into the fluid.</para>
		///
		/// <see cref="BrireTix.Fluvio.FluidParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticles(BrireTix.Fluvio.FluidParticle[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticles" />
		/// <see cref="BrireTix.Fluvio.Fluid.particleCount" />
		/// <see cref="BrireTix.Fluvio.Fluid.activeParticleCount" />
		/// <see cref="BrireTix.Fluvio.Fluid.SetParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.SetParticles" />
		/// </summary>
		/// <returns>The particle.</returns>
		/// <param name="ID">ID.</param>
		public FluidParticle GetParticle(int ID)
		{
			if (ID < 0 || ID >= _particles.Count)
			{
				throw new IndexOutOfRangeException("ID < 0 || ID >= _particles.Count");
			}
			return _particles[ID];
		}

		/// <summary>
		/// Sets an array of particle data in this fluid to a new data set.
		///
		/// <para>
		/// This is used to insert particles back into the fluid after they have been retrieved from the particle singleton.
		/// This returns a copy of the particle data array and won't directly modify any singleton data unless used in conjunction with this method.
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.FluidParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticles(BrireTix.Fluvio.FluidParticle[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticles(ref BrireTix.Fluvio.FluidParticle[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.SetParticle" />
		/// </summary>
		/// <param name="particles">Particles.</param>
		/// <param name="count">Count.</param>
		public void SetParticles(FluidParticle[] particles, int count)
		{
			// Copies no more than the pool holds, so extra entries in the input are ignored.
			int length = Mathf.Min(count, _particles.Count);
			for (int i = 0; i < length; i++)
			{
				_particles[i] = particles[i];
			}
		}

		/// <summary>
		/// Sets a single particle in the fluid.
		///
		/// <see cref="BrireTix.Fluvio.FluidParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticles(BrireTix.Fluvio.FluidParticle[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticles(ref BrireTix.Fluvio.FluidParticle[])" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.SetParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.particles" />
		/// </summary>
		/// <param name="particle">Particle.</param>
		/// <param name="ID">ID.</param>
		public void SetParticle(FluidParticle particle, int ID)
		{
			if (ID < 0 || ID >= _particles.Count)
			{
				throw new IndexOutOfRangeException("ID < 0 || ID >= _particles.Count");
			}
			_particles[ID] = particle;
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="BrireTix.Fluvio.Fluid"/> uses gravity from the physics system.
		/// </summary>
		/// <value>
		/// <c>true</c> if use gravity; otherwise, <c>false</c>.
		/// </value>
		public bool useGravity
		{
			get
			{
				return m_UseGravity;
			}
			set
			{
				m_UseGravity = value;
			}
		}

		/// <summary>
		/// Gets or sets the dimensions.
		///
		/// <para>Note that this is only used as an internal check to see if the user wants to use 2D or 3D. You can achieve both 2D and 3D fluid simulations using the 3 Axes radio buttons.</para>
		///
		/// Warning: Experimental. Currently 2D support is close but doesn't output any visual differences.
		/// </summary>
		/// <value>
		/// The dimensions.
		/// </value>
		public FluidAxes dimensions
		{
			get
			{
				return m_Dimensions;
			}
			set
			{
				m_Dimensions = value;
			}
		}

		/// <summary>
		/// Gets or sets the layer.
		///
		/// This is cached at the start of the component's lifecycle. You need to call <see cref="BrireTix.Fluvio.Fluid.GetLayerMask_INTERNAL_CALL" /> if you manually change this at runtime.
		/// </summary>
		/// <value>
		/// The layer.
		/// </value>
		public int layer
		{
			get
			{
				return gameObject.layer;
			}
			set
			{
				if (gameObject.layer != value)
				{
					gameObject.layer = value;
					// The cached mask is rebuilt only when the layer actually changes.
					GetLayerMask_INTERNAL_CALL();
				}
			}
		}
		
		/// <summary>
		/// Gets the type of the BroadPhase method.
		///
		/// <see cref="BrireTix.Fluvio.BroadPhase.FluidIndexGrid" />
		/// </summary>
		/// <value>
		/// The type of the broad phase.
		/// </value>
		public FluidBroadPhaseType broadPhaseType
		{
			get
			{
				return m_BroadPhaseType;
			}
		}

		/// <summary>
		/// Gets or sets the broad phase workspace.
		///
		/// Warning: It is not recommended to modify this at runtime. Generally used for debugging purposes.
		/// </summary>
		/// <value>
		/// The broad phase size.
		/// </value>
		public float broadPhaseSize
		{
			get
			{
				return m_BroadPhaseSize;
			}
			set
			{
				// The reset runs before the new size is stored. Then the broad phase index is
				// rebuilt for the new size.
				if (m_BroadPhaseSize != value)
				{
					ResetObject();
					m_BroadPhaseSize = value;
					if (_broadPhase != null)
					{
						_broadPhase.Initialize (this); // Refresh BroadPhase index to new size
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the broad phase offset.
		///
		/// Warning: It is not recommended to modify this at runtime. Generally used for debugging purposes.
		/// </summary>
		/// <value>
		/// The broad phase offset.
		/// </value>
		public Vector3 broadPhaseOffset
		{
			get
			{
				return m_BroadPhaseOffset;
			}
			set
			{
				if (m_BroadPhaseOffset != value)
				{
					ResetObject();
					m_BroadPhaseOffset = value;
					if (_broadPhase != null)
					{
						_broadPhase.Initialize (this); // Refresh BroadPhase index to new offset
					}
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the particle skin width.
		///
		/// This is the extended skin of a particle's bounding volume. This allows for a smaller smoothing distance.
		///
		/// Warning: It is not recommended to modify this at runtime. Generally used for debugging purposes.
		/// </summary>
		/// <value>
		/// The width of the particle skin.
		/// </value>
		public float particleSkinWidth
		{
			get
			{
				return m_ParticleSkinWidth;
			}
			set
			{
				if (m_ParticleSkinWidth != value)
				{
					m_ParticleSkinWidth = value;
					if (_broadPhase != null)
					{
						_broadPhase.Initialize(this);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the smoothing distance.
		///
		/// This is the radius of the particle's smoothing kernel interaction.
		///
		/// Warning: It is not recommended to modify this at runtime. Generally used for debugging purposes.
		/// </summary>
		/// <value>
		/// The smoothing distance.
		/// </value>
		public float smoothingDistance
		{
			get
			{
				return m_SmoothingDistance;
			}
			set
			{
				if (m_SmoothingDistance != value)
				{
					// Cell spacing and the broad phase both depend on the smoothing distance, so
					// both are rebuilt after the reset.
					ResetObject();
					m_SmoothingDistance = value;
					_solver.SetCellSpace(this);
					if (_broadPhase != null)
					{
						_broadPhase.Initialize(this);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of neighbourhood interactions per particle.
		///
		/// Warning: Changing this value causes a SPH and memory reallocation.
		/// </summary>
		/// <value>
		/// The max interactions.
		/// </value>
		public int maxInteractions
		{
			get
			{
				return m_MaxInteractions;
			}
			set
			{
				// Values of zero or below are ignored. A change resizes every particle's neighbor
				// array and rebuilds the broad phase.
				if (value > 0 && m_MaxInteractions != value)
				{
					m_MaxInteractions = value;
					for (int i = 0; i < _particles.Count; i++)
					{
						// Particles are structs, so the resized copy has to be written back into
						// the list.
						FluidParticle particle = _particles[i];
						Array.Resize(ref particle._neighbors, m_MaxInteractions);
						_particles[i] = particle;
					}
					if (_broadPhase != null)
					{
						_broadPhase.Initialize(this);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the particle mass.
		///
		/// This is simply the volume over the time step. Usually defined as 0.02f * smoothingDistance to the power of 3 (times) 0.5f
		/// </summary>
		/// <value>
		/// The particle mass.
		/// </value>
		public float particleMass
		{
			get
			{
				return m_ParticleMass;
			}
			set
			{
				m_ParticleMass = value;
				// The cached inverse mass has to follow the mass; a mass of zero gives infinity.
				_invMass = 1f / m_ParticleMass;
			}
		}

		/// <summary>
		/// Gets the fluid mass.
		///
		/// <see cref="BrireTix.Fluvio.Fluid.particleMass" />
		/// </summary>
		/// <value>
		/// The fluid mass.
		/// </value>
		public float fluidMass
		{
			get
			{
				return m_ParticleMass * m_ParticleCount;
			}
		}

		/// <summary>
		/// Gets or sets the initial density.
		///
		/// Normal density is 1000 units which is scaled down to 100.
		/// 
		/// This represents the density of a particle when a state of equilibrium is reached.
		/// </summary>
		/// <value>
		/// The initial density.
		/// </value>
		public float initialDensity
		{
			get
			{
				return m_InitialDensity;
			}
			set
			{
				m_InitialDensity = value;
			}
		}

		/// <summary>
		/// Gets or sets the minimum density.
		///
		/// This represents the minimum density a particle witihn the simulation can acquire.
		/// 
		/// Normal density is 1000 units which is scaled down to 100.
		/// </summary>
		/// <value>
		/// The minimum density.
		/// </value>
		public float minimumDensity
		{
			get
			{
				return m_MinimumDensity;
			}
			set
			{
				m_MinimumDensity = value;
			}
		}

		/// <summary>
		/// Gets or sets the viscosity.
		///
		/// This is used to reduce velocity in a fluid.
		/// 
		/// Results in smoother more fluid movement but will cost more iterations per second.
		/// </summary>
		/// <value>
		/// The viscosity.
		/// </value>
		public float viscosity
		{
			get
			{
				return m_Viscosity;
			}
			set
			{
				m_Viscosity = value;
			}
		}

		/// <summary>
		/// Gets or sets the gas constant.
		///
		/// This value is used when calculating a particle pressure. Defined as pressure = this * (density - DensityZero)
		///
		/// This dictates how easily the simulation can fluctuate pressure within fluids. Increasing for more liquid like properties.
		/// </summary>
		/// <value>
		/// The gas constant.
		/// </value>
		public float gasConstant
		{
			get
			{
				return m_GasConstant;
			}
			set
			{
				m_GasConstant = value;
			}
		}

		/// <summary>
		/// Gets or sets the interactive force.
		///
		/// To reset, set to <see cref="UnityEngine.Vector3.zero" />. To only affect the X axis, set to eg: "new Vector3 (1, 0, 0);"
		///
		/// This force is added to each particle position in the solver. In a game, this can be made to represent a mouse force to interact with fluids.
		/// </summary>
		/// <value>
		/// The interactive force.
		/// </value>
		public Vector3 interactiveForce
		{
			get
			{
				return m_InteractiveForce;
			}
			set
			{
				m_InteractiveForce = value;
			}
		}

		/// <summary>
		/// Gets or sets the damping.
		///
		/// This is the scale of the current velocity calculation in the integration step. Keep below 1 and as close to <see cref="UnityEngine.Mathf.Epsilon"/> for more realism.
		/// </summary>
		/// <value>
		/// The damping.
		/// </value>
		public float damping
		{
			get
			{
				return m_Damping;
			}
			set
			{
				m_Damping = value;
			}
		}

		/// <summary>
		/// Gets or sets the velocity limit.
		///
		/// This is used when calculting velocity within a simulation. This is defined as velocity = Mathf.Min (VelocityLimitSPH, particle.velocity) Where velocities are separated into
		///
		/// a 3-component vector.
		/// </summary>
		/// <value>
		/// The velocity limit.
		/// </value>
		public float velocityLimit
		{
			get
			{
				return m_VelocityLimit;
			}
			set
			{
				m_VelocityLimit = value;
			}
		}

		/// <summary>
		/// Gets or sets the velocity dampen.
		///
		/// This is the velocity calculation when a particle hits a fluid boundary.
		///
		/// Velocity = particle.Velocity - VelocityDampen * particle.Velocity * direction
		/// Velocity = normalVelocity - 2 * normalVelocity
		/// Velocity = -normalVelocity
		/// </summary>
		/// <value>
		/// The velocity dampen.
		/// </value>
		public float velocityDampen
		{
			get
			{
				return m_VelocityDampen;
			}
			set
			{
				m_VelocityDampen = value;
			}
		}

		/// <summary>
		/// Gets or sets the solver iteration count.
		///
		/// This is the amount of iterations a simulation update will need prior to rendering a final position. Higher values will cost more resources.
		/// </summary>
		/// <value>
		/// The solver iteration count.
		/// </value>
		public int solverIterationCount
		{
			get
			{
				return m_SolverIterationCount;
			}
			set
			{
				m_SolverIterationCount = value;
			}
		}

		/// <summary>
		/// The main material of <see cref="BrireTix.Fluvio.Plugins.FluidParticleRenderer" />. 
		///
		/// <para>
		/// This is equivalent to Renderer.material
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Plugins.FluidParticleRenderer" />
		/// </summary>
		/// <value>
		/// The material.
		/// </value>
		public Material material
		{
			get
			{
				// The first branch reads from the registered particle renderer. If there is none,
				// it falls back to a ParticleSystem on the same GameObject. The setter has no
				// fallback.
				if (m_ParticleRenderer)
				{
					return m_ParticleRenderer.renderer.material;
				}
				else
				{
					var particleSystem = GetComponent<ParticleSystem>();
					if (particleSystem)
					{
						return particleSystem.renderer.material;
					}
					Debug.LogError("Fluid (" + name + "): No particle renderer found - cannot retrieve a material");
				}
				return null;
			}
			set
			{
				if (m_ParticleRenderer)
				{
					m_ParticleRenderer.renderer.material = value;
				}
				else
				{
					Debug.LogError("Fluid (" + name + "): No particle renderer found - cannot assign a material");
				}
			}
		}

		/// <summary>
		/// The array of materials <see cref="BrireTix.Fluvio.Plugins.FluidParticleRenderer" />.
		///
		/// <para>
		/// This is equivalent to Renderer.materials
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Plugins.FluidParticleRenderer" />
		/// </summary>
		/// <value>
		/// The materials.
		/// </value>
		public Material[] materials
		{
			get
			{
				if (m_ParticleRenderer)
				{
					return m_ParticleRenderer.renderer.materials;
				}
				else
				{
					var particleSystem = GetComponent<ParticleSystem>();
					if (particleSystem)
					{
						return particleSystem.renderer.materials;
					}
					Debug.LogError("Fluid (" + name + "): No particle renderer found - cannot retrieve a material array");
				}
				return null;
			}
			set
			{
				if (m_ParticleRenderer)
				{
					m_ParticleRenderer.renderer.materials = value;
				}
				else
				{
					Debug.LogError("Fluid (" + name + "): No particle renderer found - cannot assign a material array");
				}
			}
		}

		/// <summary>
		/// The shared material of <see cref="BrireTix.Fluvio.Plugins.FluidParticleRenderer" />
		///
		/// <para>
		/// This is equivalent to Renderer.sharedMaterial
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Plugins.FluidParticleRenderer" />
		/// </summary>
		/// <value>
		/// The shared material.
		/// </value>
		public Material sharedMaterial
		{
			get
			{
				if (m_ParticleRenderer)
				{
					return m_ParticleRenderer.renderer.sharedMaterial;
				}
				else
				{
					var particleSystem = GetComponent<ParticleSystem>();
					if (particleSystem)
					{
						return particleSystem.renderer.sharedMaterial;
					}
					Debug.LogError("Fluid (" + name + "): No particle renderer found - cannot retrieve a shared material");
				}
				return null;
			}
			set
			{
				if (m_ParticleRenderer)
				{
					m_ParticleRenderer.renderer.sharedMaterial = value;
				}
				else
				{
					Debug.LogError("Fluid (" + name + "): No particle renderer found - cannot assign a shared material");
				}
			}
		}

		/// <summary>
		/// The materials array of <see cref="BrireTix.Fluvio.Plugins.FluidParticleRenderer" />
		///
		/// <para>
		/// This is equivalent to Renderer.sharedMaterials
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Plugins.FluidParticleRenderer" />
		/// </summary>
		/// <value>
		/// The shared materials.
		/// </value>
		public Material[] sharedMaterials
		{
			get
			{
				if (m_ParticleRenderer)
				{
					return m_ParticleRenderer.renderer.sharedMaterials;
				}
				else
				{
					var particleSystem = GetComponent<ParticleSystem>();
					if (particleSystem)
					{
						return particleSystem.renderer.sharedMaterials;
					}
					Debug.LogError("Fluid (" + name + "): No particle renderer found - cannot retrieve a shared material array");
				}
				return null;
			}
			set
			{
				if (m_ParticleRenderer)
				{
					m_ParticleRenderer.renderer.sharedMaterials = value;
				}
				else
				{
					Debug.LogError("Fluid (" + name + "): No particle renderer found - cannot assign a shared material array");
				}
			}
		}

		/// <summary>
		/// Finds a fluid by a string.
		///
		/// The function that is a wrapper for Object.FindSceneObjectOfType. It will return the first object that is found with this name.
		/// </summary>
		/// <returns>The first <see cref="BrireTix.Fluvio.Fluid" /> found.</returns>
		/// <param name="name">Name.</param>
		public static Fluid Find(string name)
		{
			var objects = FindSceneObjectsOfType(typeof(Fluid));
			foreach (var o in objects)
			{
				if (o.name == name)
				{
					return (Fluid)o;
				}
			}
			return null;
		}

		/// <summary>
		/// Finds all the fluids with the string name query.
		/// </summary>
		/// <returns>All <see cref="BrireTix.Fluvio.Fluid" />(s) found with this name.</returns>
		/// <param name="name">Name.</param>
		public static Fluid[] FindAll(string name)
		{
			var objects = FindSceneObjectsOfType(typeof(Fluid));
			var foundFluids = new List<Fluid>();
			foreach (var o in objects)
			{
				if (o.name == name)
				{
					foundFluids.Add((Fluid)o);
				}
			}
			return foundFluids.ToArray();
		}

		/// <summary>
		/// Gets all <see cref="BrireTix.Fluvio.Fluid" />(s) within the scene.
		///
		/// Wrapper for Object.FindSceneObjectsOfType
		/// </summary>
		/// <returns>An array of all <see cref="BrireTix.Fluvio.Fluid" />(s).</returns>
		public static Fluid[] All()
		{
			return (Fluid[])FindSceneObjectsOfType(typeof(Fluid));
		}

		/// <summary>
		/// Starts a new plugin for this fluid.
		///
		/// <para>
		/// Plugins only update the Physics update or/and LateUpdate depending on the plugin. <see cref="BrireTix.Fluvio.Plugins" />
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Fluid.plugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemovePlugin" />
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// </summary>
		/// <param name="plugin">Plugin.</param>
		public void StartPlugin(FluidPlugin plugin)
		{
			ChangePluginState_INTERNAL_CALL(plugin, true, false);
		}

		/// <summary>
		/// Stops an existing plugin for this fluid.
		///
		/// <para>
		/// Plugins only update the Physics update or/and LateUpdate depending on the plugin. <see cref="BrireTix.Fluvio.Plugins" />
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Fluid.plugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemovePlugin" />
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// </summary>
		/// <param name="plugin">Plugin.</param>
		public void StopPlugin(FluidPlugin plugin)
		{
			ChangePluginState_INTERNAL_CALL(plugin, false, false);
		}

		/// <summary>
		/// Starts all plugins for this fluid.
		///
		/// <para>
		/// Plugins only update the Physics update or/and LateUpdate depending on the plugin. <see cref="BrireTix.Fluvio.Plugins" />
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Fluid.plugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemovePlugin" />
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// </summary>
		public void StartAllPlugins()
		{
			ChangePluginState_INTERNAL_CALL(null, true, true);
		}

		/// <summary>
		/// Stops all plugins for this fluid.
		///
		/// <para>
		/// Plugins only update the Physics update or/and LateUpdate depending on the plugin. <see cref="BrireTix.Fluvio.Plugins" />
		/// </para>
		///
		/// <see cref="BrireTix.Fluvio.Fluid.plugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemovePlugin" />
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// </summary>
		public void StopAllPlugins()
		{
			ChangePluginState_INTERNAL_CALL(null, false, true);
		}

		/// <summary>
		/// Gets a plugin and casts it to this type.
		///
		/// This example used FluidParticleRenderer but could be used on any FluidPlugin.
		/// # var plugin = GetPlugin&lt;FluidParticleRenderer&gt;() != null;
		/// <see cref="BrireTix.Fluvio.Fluid.plugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemovePlugin" />
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// </summary>
		public T GetPlugin<T>() where T : FluidPlugin
		{
			if (m_Plugins.Count == 0)
			{
				return null;
			}
			// The search runs on a copy of the plugin list, and the first plugin of type T wins.
			// Returns null when there are no plugins or none match.
			var plugins = new List<FluidPlugin>(m_Plugins);
			return (T)plugins.Find(delegate (FluidPlugin p)
			{
				return p is T;
			});
		}

		/// <summary>
		/// Get a list of specific plugins
		///
		/// <see cref="BrireTix.Fluvio.Fluid.plugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.StartAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.StopAllPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.GetPlugins" />
		/// <see cref="BrireTix.Fluvio.Fluid.AddPlugin" />
		/// <see cref="BrireTix.Fluvio.Fluid.RemovePlugin" />
		/// <see cref="BrireTix.Fluvio.Plugins.FluidPlugin" />
		/// </summary>
		/// <returns>The plugins.</returns>
		public IEnumerable<T> GetPlugins<T>() where T : FluidPlugin
		{
			// An empty plugin list returns null here, not an empty sequence.
			if (m_Plugins.Count == 0)
			{
				return null;
			}
			var plugins = new List<FluidPlugin>(m_Plugins);
			return Array.ConvertAll(plugins.FindAll(delegate (FluidPlugin p)
			{
				return p is T;
			}).ToArray(), delegate (FluidPlugin p)
			{
				return (T)p;
			});
		}

		/// <summary>
		/// Returns the bounds of this fluid.
		///
		/// This isn't cached.
		/// </summary>
		/// <returns></returns>
		public Bounds GetFluidBounds()
		{
			Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
			// With no active particles the result is an empty box at the origin.
			if (m_ParticleCount == 0)
			{
				return bounds;
			}
			bool encapsulate = false;
			foreach (FluidParticle particle in _particles)
			{
				if (particle.enabled)
				{
					// Each enabled particle adds a cube whose full size equals its smoothing
					// distance, centred on its position.
					var particleBounds = new Bounds(particle._position, new Vector3(particle._smoothingDistance, particle._smoothingDistance, particle._smoothingDistance));
					// The first enabled particle replaces the zero box, so the origin is not
					// pulled into the bounds.
					if (!encapsulate)
					{
						encapsulate = true;
						bounds = particleBounds;
					}
					else
					{
						bounds.Encapsulate(particleBounds);
					}
				}
			}
			return bounds;
		}

		/// <summary>
		/// Calls the ResetObject callback.
		///
		/// <b>Note:</b> You can use this at runtime to refresh the SPH to the current topology of the broad phase style when the broad phase type is an index grid.
		///
		/// <see cref="BrireTix.Fluvio.Fluid.OnResetObject" />
		/// </summary>
		public void ResetObject()
		{
			// The broad phase, the emitters and the solver forces are reset before listeners are
			// notified, so handlers see the cleared state.
			if (_broadPhase != null)
			{
				((IResettable)_broadPhase).ResetObject();
			}
			foreach (FluidEmitter emitter in m_Emitters)
			{
				if (!emitter)
				{
					continue;
				}
				emitter.ResetObject();
			}
			// Unlike the broad phase, _solver is used without a null check, so it must already
			// exist (Awake creates it).
			_solver.ClearForces();

			if (OnResetObject_INTERNAL != null)
			{
				OnResetObject_INTERNAL(this);
			}
		}

		private void OnDrawGizmos()
		{
			if (!Application.isPlaying)
			{
				return;
			}
			var bounds = GetFluidBounds();
			Gizmos.DrawWireCube(bounds.center, bounds.size);
			Gizmos.color = new Color(1f, 1f, 1f, 0.25f);
			foreach (FluidParticle particle in _particles)
			{
				if (particle.enabled)
				{
					Gizmos.DrawWireSphere(particle._position, particle._smoothingDistance);
				}
			}
		}
		
		/// <summary>
		/// Builds the mask of layers this fluid collides with. Each layer that physics ignores
		/// against the fluid's layer gets its bit set, and the result is then inverted. Example: if
		/// layer 8 alone is ignored, the mask is every bit except 1 &lt;&lt; 8.
		/// </summary>
		internal void GetLayerMask_INTERNAL_CALL()
		{
			_layerMask = 0;
			// Unity has 32 layers, one bit each in an int mask.
			for (int i = 0; i < 32; i++)
			{
				// Ignore layer check
				if (Physics.GetIgnoreLayerCollision(gameObject.layer, i))
				{
					// Shift binds tighter than |, so this sets bit i.
					_layerMask = _layerMask | 1 << i;
				}
			}
			_layerMask = ~_layerMask;
		}

		internal void ProcessChanges()
		{
			// The flag is cleared only after allocation finishes, so an exception during
			// allocation leaves it set for the next frame.
			if (m_ShouldAllocateParticles)
			{
				AllocateParticles();
				m_ShouldAllocateParticles = false;
			}
		}
		
		/// <summary>
		/// Resizes the pool to the sum of all live emitters' maxParticles, dropping destroyed
		/// emitters from the list on the way and setting each remaining ID to its list position.
		/// After a RemoveAt the index steps back so the next entry is not skipped.
		/// </summary>
		internal void AllocateParticles()
		{
			int particles = 0;
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				if (!m_Emitters[i])
				{
					m_Emitters.RemoveAt(i--);
				}
				else
				{
					m_Emitters[i]._emitterID = i;
					// In editor optimization mode each emitter gets its maxParticles divided by
					// _editorDownsample, using integer division. Example: maxParticles 1000 with
					// downsample 2 gives 500, and 3 with downsample 2 gives 1.
					particles += _editorOptimization ? m_Emitters[i].maxParticles / _editorDownsample : m_Emitters[i].maxParticles;
				}
			}
			if (particles < 0)
			{
				throw new ArgumentException("count < 0");
			}
			// With no emitters the simulation is reset and one particle is still kept, so the pool
			// is never empty after allocation.
			if (particles == 0)
			{
				ResetObject();
				particles = 1;
			}
			int numCurrentParticles = _particles.Count;
			if (numCurrentParticles < particles)
			{
				if (_broadPhase != null)
				{
					// The broad phase capacity is raised before the new particles are added, and
					// the tree is rebalanced after.
					_broadPhase.SetCapacity(particles);
				}
				for (int i = numCurrentParticles; i < particles; i++)
				{
                    var particle = new FluidParticle();
					// Both -1 values mark a slot that has never been registered with the broad
					// phase or queried.
					particle._proxyID = -1;
					particle._lastQuery = -1;
					// Every particle's neighbor array is sized to m_MaxInteractions; the
					// maxInteractions setter resizes existing ones to keep this rule.
					Array.Resize(ref particle._neighbors, m_MaxInteractions);
					_particles.Add(particle);
				}
				RebalanceTree();
				if (OnAllocation_INTERNAL != null)
				{
					OnAllocation_INTERNAL(numCurrentParticles, particles);
				}
			}
			else if (numCurrentParticles > particles)
			{
				// Shrinking runs from the end: live particles are despawned and broad phase
				// proxies removed before the slot is deleted.
				for (int i = numCurrentParticles - 1; i >= particles; i--)
				{
					var particle = _particles[i];
					if (particle.enabled)
					{
						DespawnParticle(particle);
					}
					if (particle._proxyID != -1 && _broadPhase != null)
					{
						_broadPhase.RemoveProxy(particle._proxyID);
					}
					_particles.RemoveAt(i);
				}
				// Here the capacity is lowered only after the extra proxies are gone.
				if (_broadPhase != null)
				{
					_broadPhase.SetCapacity(particles);
				}
				RebalanceTree();
				if (OnAllocation_INTERNAL != null)
				{
					OnAllocation_INTERNAL(numCurrentParticles, particles);
				}
			}
		}

		internal void RebalanceTree()
		{
			if (_broadPhase != null)
			{
				_broadPhase.Rebalance();
			}
		}

		internal int DrawDebug(Camera camera)
		{
			if (_broadPhase != null)
			{
				return _broadPhase.DrawDebug(camera);
			}
			return -1;
		}

		internal int AddEmitter_INTERNAL_CALL(FluidEmitter emitter)
		{
			m_Emitters.Add(emitter);
			m_ShouldAllocateParticles = true;
			return m_Emitters.Count - 1;
		}

		/// <summary>
		/// Removes by cached index if it is in range, otherwise by reference. Destroyed emitters
		/// are then dropped, and the remaining IDs are rewritten to match list positions. After a
		/// RemoveAt the index steps back so the next entry is not skipped.
		/// </summary>
		internal void RemoveEmitter_INTERNAL_CALL(FluidEmitter emitter)
		{
			if (emitter._emitterID < m_Emitters.Count)
			{
				m_Emitters.RemoveAt(emitter._emitterID);
			}
			else
			{
				m_Emitters.Remove(emitter);
			}
			//Rebalance indices
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				if (!m_Emitters[i])
				{
					m_Emitters.RemoveAt(i--);
				}
				else
				{
					m_Emitters[i]._emitterID = i;
				}
			}
			// Changing the emitter set marks the pool for reallocation on the next FixedUpdate.
			m_ShouldAllocateParticles = true;
		}

		internal int AddAttractor_INTERNAL_CALL(FluidAttractor attractor)
		{
			m_Attractors.Add(attractor);
			return m_Attractors.Count - 1;
		}

		/// <summary>
		/// Same cached-index removal as for emitters, then each remaining attractor's ID is set to
		/// its new position.
		/// </summary>
		internal void RemoveAttractor_INTERNAL_CALL(FluidAttractor attractor)
		{
			if (attractor._attractorID < m_Attractors.Count)
			{
				m_Attractors.RemoveAt(attractor._attractorID);
			}
			else
			{
				m_Attractors.Remove(attractor);
			}
			// Rebalance 
			for (int i = 0; i < m_Attractors.Count; i++)
			{
				m_Attractors[i]._attractorID = i;
			}
		}

		/// <summary>
		/// Only one FluidParticleRenderer is allowed per fluid, because m_ParticleRenderer holds a
		/// single reference that the material properties and update loops use.
		/// </summary>
		internal int AddPlugin_INTERNAL_CALL(FluidPlugin plugin)
		{
			if (plugin is FluidParticleRenderer)
			{
				foreach (FluidPlugin p in m_Plugins)
				{
					if (p is FluidParticleRenderer)
					{
						throw new InvalidOperationException("Trying to add two FluidParticleRenderer components to the same fluid. This is not allowed.");
					}
				}
				m_ParticleRenderer = plugin as FluidParticleRenderer;
			}
			m_Plugins.Add(plugin);
			return m_Plugins.Count - 1;
		}

		/// <summary>
		/// Same index removal as for emitters. Destroyed plugins are dropped and the remaining IDs
		/// are renumbered.
		/// </summary>
		internal void RemovePlugin_INTERNAL_CALL(FluidPlugin plugin)
		{
			if (plugin._pluginID < m_Plugins.Count)
			{
				m_Plugins.RemoveAt(plugin._pluginID);
			}
			else
			{
				m_Plugins.Remove(plugin);
			}
			// Rebalance indices
			for (int i = 0; i < m_Plugins.Count; i++)
			{
				if (!m_Plugins[i])
				{
					m_Plugins.RemoveAt(i--);
				}
				else
				{
					m_Plugins[i]._pluginID = i;
				}
			}
		}

		/// <summary>
		/// Adds a particle to the simulation from the particle pool.
		///
		/// <see cref="BrireTix.Fluvio.FluidParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.DespawnParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.OnFluidEmission" />
		/// </summary>
		/// <returns>The spawned particle, or null if no free particle was found.</returns>
		/// <param name="emitter">Emitter.</param>
		/// <param name="position">Position.</param>
		/// <param name="force">Force.</param>
		public FluidParticle? SpawnParticle(FluidEmitter emitter, Vector3 position, Vector3 force)
		{
			if (emitter == null || emitter.fluid != this)
			{
				throw new ArgumentNullException("Emitter is null or not added to the fluid.");
			}
			return SpawnParticle_INTERNAL_CALL(emitter, position, force);
		}

		/// <summary>
		/// Searches the pool for a slot with no emitter, starting at m_Ptr and wrapping once; m_Ptr
		/// is left on the slot it returned so the next call resumes there. Returns null when the
		/// pool is empty or every slot has an emitter.
		/// </summary>
		private FluidParticle? SpawnParticle_INTERNAL_CALL(FluidEmitter emitter, Vector3 position, Vector3 force)
		{
			if (_particles.Count == 0)
			{
				return null;
			}
			// When the cursor sits exactly at the end, one pass from index 0 covers the whole
			// pool.
			if (m_Ptr == _particles.Count)
			{
				m_Ptr = 0;
				while (m_Ptr < _particles.Count)
				{
					FluidParticle particle = _particles[m_Ptr];
					if (!particle._emitter)
					{
						// With an index grid the proxy ID is the particle's own pool index, which
						// DespawnParticle_INTERNAL_CALL later uses to write the particle back into
						// _particles.
						if (m_BroadPhaseType == FluidBroadPhaseType.IndexGrid)
						{
							particle._proxyID = m_Ptr;
						}
						particle.Initialize(emitter, ref position, ref force);
						m_ParticleCount++;
						// FluidParticle is copied by value, so the initialized copy has to be
						// stored back or the pool slot would keep its old state.
						_particles[m_Ptr] = particle;
						return particle;
					}
					m_Ptr++;
				}
			}
			else
			{
				// searchStart marks where this search began, so the second pass after wrapping stops
				// before slots the first pass already checked. Example: with 10 particles and
				// m_Ptr at 6, the first pass scans 6..9 and the second scans 0..5.
				int searchStart = Mathf.Min(m_Ptr, _particles.Count);
				while (m_Ptr < _particles.Count)
				{
					FluidParticle particle = _particles[m_Ptr];
					if (!particle._emitter)
					{
						if (m_BroadPhaseType == FluidBroadPhaseType.IndexGrid)
						{
							particle._proxyID = m_Ptr;
						}
						particle.Initialize(emitter, ref position, ref force);
						m_ParticleCount++;
						_particles[m_Ptr] = particle;
						return particle;
					}
					m_Ptr++;
				}
				m_Ptr = 0;
				while (m_Ptr < searchStart)
				{
					FluidParticle particle = _particles[m_Ptr];
					if (!particle._emitter)
					{
						if (m_BroadPhaseType == FluidBroadPhaseType.IndexGrid)
						{
							particle._proxyID = m_Ptr;
						}
						particle.Initialize(emitter, ref position, ref force);
						m_ParticleCount++;
						_particles[m_Ptr] = particle;
						return particle;
					}
					m_Ptr++;
				}

			}
			return null;
		}

		/// <summary>
		/// Writes the despawned copy back to the slot named by its proxy ID. A proxy ID at or
		/// beyond the pool size leaves the pool and the active count unchanged.
		/// </summary>
		private void DespawnParticle_INTERNAL_CALL(ref FluidParticle particle)
		{
			if (particle._proxyID >= _particles.Count)
			{
				return;
			}
			particle._emitter = null;
			particle._renderFrame = 0;
			_particles[particle._proxyID] = particle;
			// The active count is kept from going below zero if despawns outnumber spawns.
			if (m_ParticleCount > 0)
			{
				m_ParticleCount--;
			}
		}
		
		/// <summary>
		/// Coroutine body for a delayed despawn; it waits the given time, then despawns the particle
		/// in the copy's pool slot if that slot is still live, so a repeated call despawns once.
		/// </summary>
		internal IEnumerator DespawnParticle_INTERNAL_CALL(FluidParticle particle, float time)
		{
			yield return new WaitForSeconds(time);
			if (particle._proxyID < _particles.Count && _particles[particle._proxyID].enabled) {
				DespawnParticle(_particles[particle._proxyID]);
			}
		}
		
		/// <summary>
		/// Removes a particle from the simulation.
		///
		/// <see cref="BrireTix.Fluvio.FluidParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.SpawnParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.OnFluidEmission" />
		/// </summary>
		/// <param name="particle">Particle.</param>
		public void DespawnParticle(FluidParticle particle)
		{
			// A proxy ID of -1 is what AllocateParticles gives a new pool slot, and a null emitter
			// is what a despawn leaves, so either means the particle is not live.
			if (particle._proxyID == -1 || particle._emitter == null)
			{
				throw new ArgumentException("Particle is invalid or not spawned.");
			}
			// The emitter's count is decreased here, before the pool slot is cleared, and is also
			// kept from going below zero.
			if (particle._emitter._particleCount > 0)
			{
				particle._emitter._particleCount--;
			}
			particle._emitter.RemoveParticle(particle);
			DespawnParticle_INTERNAL_CALL(ref particle);
		}

		/// <summary>
		/// Removes the particle after a said amount of time.
		///
		/// This has slightly better performance than calling <see cref="BrireTix.Fluvio.Fluid.DespawnParticle(BrireTix.Fluvio.FluidParticle)" />
		/// by using the yield stack over the span of time and it will also prevent duplicative calls.
		///
		/// <see cref="BrireTix.Fluvio.FluidParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.SpawnParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.DespawnParticle" />
		/// <see cref="BrireTix.Fluvio.Fluid.OnFluidEmission" />
		/// </summary>
		/// <param name="particle">Particle.</param>
		/// <param name="time">Time.</param>
		public void DespawnParticle(FluidParticle particle, float time)
		{
			// A zero or negative delay despawns at once instead of starting a coroutine.
			if (time > 0f)
			{
				StartCoroutine(DespawnParticle_INTERNAL_CALL(particle, time));
			}
			else
			{
				DespawnParticle(particle);
			}
		}

		/// <summary>
		/// With all set, the plugin argument is ignored. Otherwise, a plugin not in this fluid's
		/// list is left unchanged.
		/// </summary>
		internal void ChangePluginState_INTERNAL_CALL(FluidPlugin plugin, bool state, bool all)
		{
			if (m_Plugins.Count == 0)
			{
				return;
			}
			if (all)
			{
				foreach (FluidPlugin p in m_Plugins)
				{
					p.enabled = state;
				}
			}
			else if (m_Plugins.Contains(plugin))
			{
				plugin.enabled = state;
			}
		}

		private void Awake()
		{
			switch (m_BroadPhaseType)
			{
				case FluidBroadPhaseType.IndexGrid:
					_broadPhase = new FluidIndexGrid(this);
					break;
				default:
					break;
			}

            _solver = new SPHSimulationSolver(this);
            
            // int.MaxValue is the serialized default, and it is read as "mask not computed yet",
            // so a mask already saved on the component is kept.
            if (_layerMask == int.MaxValue)
            {
                GetLayerMask_INTERNAL_CALL();
            }
            // The inverse mass is cached here and refreshed by the particleMass setter; a mass of
            // zero gives infinity.
            _invMass = 1f / m_ParticleMass;
            // Editor downsampling is switched off in builds, so player builds allocate each
            // emitter's full maxParticles.
            if (!Application.isEditor)
            {
                _editorOptimization = false;
            }
        }
		
		/// <summary>
		/// The bulk of the simulation update. This updates the simulation, emitters and allocations.
		/// </summary>
		private void FixedUpdate()
		{
			ProcessChanges();
			int iterations = m_SolverIterationCount;
			var timeStep = new FluvioTimeStep(Time.deltaTime, iterations);
			Vector3 gravity = m_UseGravity ? Physics.gravity : Vector3.zero;

			if (m_ParticleRenderer && m_ParticleRenderer.useExternalForces)
			{
				m_ParticleRenderer.UpdatePhysicsParticles_INTERNAL_CALL(ref timeStep);
			}

			foreach (FluidEmitter emitter in m_Emitters)
			{
				if (!emitter)
				{
					continue;
				}
				emitter.UpdateEmitter(ref timeStep);
				// An emitter whose max particle count changed requests reallocation; it takes
				// effect in the next frame's ProcessChanges.
				m_ShouldAllocateParticles = m_ShouldAllocateParticles || emitter.CheckMaxParticles();
			}

			if (OnPreSolve_INTERNAL != null)
			{
				OnPreSolve_INTERNAL(timeStep);
			}
			
			_solver.Synchronize();
			
			if (_broadPhase != null && _broadPhase.isDirty)
			{
				RebalanceTree();
			}
			
			_broadPhaseTime = FluidProfiler.StopwatchTime();

			_solver.StartSolverFrame (ref timeStep);
			_solver.FindNeighbors();

			foreach (FluidAttractor attractor in m_Attractors)
			{
				if (!attractor)
				{
					continue;
				}
				attractor.UpdateAttractor(ref timeStep);
			}

			// The integration time is the sum across all solver iterations.
			_integrationTime = 0d;
			// Each iteration solves and then integrates with the same time step, so the cost grows
			// linearly with solverIterationCount.
			for (int i = 0; i < iterations; i++)
			{
				_solver.Solve(ref timeStep);
				_solver.IntegrateVelocities(ref timeStep, ref gravity);
				_integrationTime += FluidProfiler.StopwatchTime();
			}

			if (m_ParticleRenderer && m_ParticleRenderer.useExternalForces)
			{
				m_ParticleRenderer.UpdateRenderParticles_INTERNAL_CALL(ref timeStep);
			}
			// Forces are cleared after the renderer has read the results, so the next frame starts
			// from zero accumulated force.
			_solver.ClearForces();
			if (OnPostSolve_INTERNAL != null)
			{
				OnPostSolve_INTERNAL(timeStep);
			}
		}
		
		/// <summary>
		/// The variable update. This updates the plugins.
		/// </summary>
		private void LateUpdate()
		{
			var timeStep = new FluvioTimeStep(Time.deltaTime, m_SolverIterationCount);
			// Renderers without external forces update here once per rendered frame, not per
			// physics step.
			if (m_ParticleRenderer && !m_ParticleRenderer.useExternalForces)
			{
				m_ParticleRenderer.UpdatePhysicsParticles_INTERNAL_CALL(ref timeStep);
			}
			if (m_ParticleRenderer && !m_ParticleRenderer.useExternalForces)
			{
				m_ParticleRenderer.UpdateRenderParticles_INTERNAL_CALL(ref timeStep);
			}
		}

		private void OnDestroy()
		{
			if (_broadPhase != null)
			{
				_broadPhase.Dispose();
			}
		}
	}
}
