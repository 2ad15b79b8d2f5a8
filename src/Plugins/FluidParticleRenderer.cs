using System;
using UnityEngine;
using BrireTix.FluvioInternal;

namespace BrireTix.Fluvio.Plugins
{
	/// <summary>
	/// Shows the fluid's live particles through the ParticleSystem on its own GameObject, one
	/// system particle each.
	/// </summary>
	[FluvioDocumentationName("BrireTix.Fluvio.Plugins.FluidParticleRenderer")]
	public class FluidParticleRenderer : FluidPlugin
	{
		[SerializeField]
		private bool m_UseExternalForces = false;

		private ParticleSystem.Particle[] m_SystemParticles = new ParticleSystem.Particle[0];
		private int[] m_Slots = new int[0];
		private int m_SlotCount;

		/// <summary>
		/// Gets or sets whether the particle system's own forces act on the fluid. The fluid then
		/// updates this renderer around its solve instead of after the frame.
		/// </summary>
		public bool useExternalForces
		{
			get
			{
				return m_UseExternalForces;
			}
			set
			{
				m_UseExternalForces = value;
			}
		}

		/// <summary>
		/// Reads the particle system's particles; with external forces, each live fluid particle
		/// takes the velocity of the system particle that shows it.
		/// </summary>
		internal void UpdatePhysicsParticles_INTERNAL_CALL(ref FluvioTimeStep timeStep)
		{
			var particleSystem = GetComponent<ParticleSystem>();
			if (!enabled || !fluid || !particleSystem)
			{
				return;
			}
			int count = particleSystem.GetParticles(m_SystemParticles);
			if (!m_UseExternalForces)
			{
				return;
			}
			var particles = fluid._particles;
			for (int i = 0; i < Math.Min(count, m_SlotCount); i++)
			{
				if (m_Slots[i] >= particles.Count)
				{
					continue;
				}
				FluidParticle particle = particles[m_Slots[i]];
				if (particle.enabled)
				{
					particle._velocity = m_SystemParticles[i].velocity;
					particles[m_Slots[i]] = particle;
				}
			}
		}

		/// <summary>
		/// Writes every live fluid particle's position and velocity into the particle system.
		/// </summary>
		internal void UpdateRenderParticles_INTERNAL_CALL(ref FluvioTimeStep timeStep)
		{
			var particleSystem = GetComponent<ParticleSystem>();
			if (!enabled || !fluid || !particleSystem)
			{
				return;
			}
			var particles = fluid._particles;
			Array.Resize(ref m_SystemParticles, particles.Count);
			Array.Resize(ref m_Slots, particles.Count);
			m_SlotCount = 0;
			for (int i = 0; i < particles.Count; i++)
			{
				if (particles[i].enabled)
				{
					m_SystemParticles[m_SlotCount].position = particles[i]._position;
					m_SystemParticles[m_SlotCount].velocity = particles[i]._velocity;
					m_Slots[m_SlotCount++] = i;
				}
			}
			particleSystem.SetParticles(m_SystemParticles, m_SlotCount);
		}
	}
}
