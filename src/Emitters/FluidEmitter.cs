using System.Collections.Generic;
using UnityEngine;
using BrireTix.FluvioInternal;

namespace BrireTix.Fluvio.Emitters
{
	/// <summary>
	/// Emits particles into the fluid it is added to, from its own position.
	/// </summary>
	[FluvioDocumentationName("BrireTix.Fluvio.Emitters.FluidEmitter")]
	public class FluidEmitter : FluvioBase
	{
		[SerializeField]
		private int m_MaxParticles = 1000;
		[SerializeField]
		private float m_EmissionRate = 100f;
		[SerializeField]
		private Vector3 m_InitialVelocity = Vector3.zero;

		private Fluid m_Fluid;
		private bool m_MaxParticlesChanged;
		private float m_Emission;
		private System.Random m_Random = new System.Random(0);
		private List<int> m_Particles = new List<int>();

		internal int _emitterID;
		internal int _particleCount;

		/// <summary>
		/// Occurs for each particle this emitter emits.
		/// </summary>
		public event FluidEmissionCallback OnFluidEmission;

		/// <summary>
		/// Gets the fluid this emitter is added to, or null.
		/// </summary>
		public Fluid fluid
		{
			get
			{
				return m_Fluid;
			}
			internal set
			{
				m_Fluid = value;
			}
		}

		/// <summary>
		/// Gets or sets the most particles this emitter keeps live. A change reallocates the
		/// fluid's pool on the next frame.
		/// </summary>
		public int maxParticles
		{
			get
			{
				return m_MaxParticles;
			}
			set
			{
				if (m_MaxParticles != value)
				{
					m_MaxParticles = value;
					m_MaxParticlesChanged = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the particles emitted per second.
		/// </summary>
		public float emissionRate
		{
			get
			{
				return m_EmissionRate;
			}
			set
			{
				m_EmissionRate = value;
			}
		}

		/// <summary>
		/// Gets or sets the velocity given to each emitted particle, as its starting force.
		/// </summary>
		public Vector3 initialVelocity
		{
			get
			{
				return m_InitialVelocity;
			}
			set
			{
				m_InitialVelocity = value;
			}
		}

		/// <summary>
		/// Returns true once after maxParticles changed.
		/// </summary>
		internal bool CheckMaxParticles()
		{
			bool changed = m_MaxParticlesChanged;
			m_MaxParticlesChanged = false;
			return changed;
		}

		/// <summary>
		/// Emits this frame's share of particles, carrying fractions over to the next frame. A
		/// particle that finds this emitter at its maximum or the pool full is dropped.
		/// </summary>
		internal void UpdateEmitter(ref FluvioTimeStep timeStep)
		{
			if (!m_Fluid)
			{
				return;
			}
			float spread = m_Fluid.smoothingDistance * 0.5f;
			for (m_Emission += m_EmissionRate * timeStep.deltaTime; m_Emission >= 1f; m_Emission -= 1f)
			{
				if (_particleCount >= m_MaxParticles)
				{
					continue;
				}
				Vector3 offset = new Vector3(Spread(), Spread(), Spread()) * spread;
				FluidParticle? particle = m_Fluid.SpawnParticle(this, cachedTransform.position + offset, m_InitialVelocity);
				if (particle == null)
				{
					continue;
				}
				_particleCount++;
				m_Particles.Add(particle.Value._proxyID);
				if (OnFluidEmission != null)
				{
					OnFluidEmission(this, particle.Value);
				}
			}
		}

		/// <summary>
		/// Drops the particle from this emitter's record of its live particles.
		/// </summary>
		internal void RemoveParticle(FluidParticle particle)
		{
			m_Particles.Remove(particle._proxyID);
		}

		/// <summary>
		/// Despawns this emitter's live particles and restarts its emission.
		/// </summary>
		public void ResetObject()
		{
			for (int i = m_Particles.Count - 1; i >= 0; i--)
			{
				m_Fluid.DespawnParticle(m_Fluid._particles[m_Particles[i]]);
			}
			m_Emission = 0f;
		}

		private float Spread()
		{
			return (float)m_Random.NextDouble() - 0.5f;
		}
	}
}
