using UnityEngine;
using BrireTix.FluvioInternal;

namespace BrireTix.Fluvio.Attractors
{
	/// <summary>
	/// Pulls the particles of the fluid it is added to towards its position; a negative strength
	/// pushes them away.
	/// </summary>
	[FluvioDocumentationName("BrireTix.Fluvio.Attractors.FluidAttractor")]
	public class FluidAttractor : FluvioBase
	{
		[SerializeField]
		private float m_Radius = 2f;
		[SerializeField]
		private float m_Strength = 10f;

		private Fluid m_Fluid;

		internal int _attractorID;

		/// <summary>
		/// Gets the fluid this attractor is added to, or null.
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
		/// Gets or sets the distance the pull reaches.
		/// </summary>
		public float radius
		{
			get
			{
				return m_Radius;
			}
			set
			{
				m_Radius = value;
			}
		}

		/// <summary>
		/// Gets or sets the pull at the attractor's position; it fades to nothing at the radius.
		/// </summary>
		public float strength
		{
			get
			{
				return m_Strength;
			}
			set
			{
				m_Strength = value;
			}
		}

		/// <summary>
		/// Adds the pull to the force of each live particle within the radius.
		/// </summary>
		internal void UpdateAttractor(ref FluvioTimeStep timeStep)
		{
			if (!m_Fluid)
			{
				return;
			}
			Vector3 position = cachedTransform.position;
			var particles = m_Fluid._particles;
			for (int i = 0; i < particles.Count; i++)
			{
				FluidParticle particle = particles[i];
				Vector3 direction = position - particle._position;
				float distance = direction.magnitude;
				if (!particle.enabled || distance >= m_Radius || distance == 0f)
				{
					continue;
				}
				particle._force = particle._force + direction * (m_Strength * (1f - distance / m_Radius) / distance);
				particles[i] = particle;
			}
		}
	}
}
