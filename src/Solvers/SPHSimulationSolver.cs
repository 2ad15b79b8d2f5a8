using System;
using UnityEngine;
using BrireTix.Fluvio.ObjectModel;

namespace BrireTix.Fluvio.Solvers
{
	/// <summary>
	/// Moves a fluid's live particles by smoothed particle hydrodynamics: density from the
	/// neighbours with the poly6 kernel, pressure and viscosity forces with the spiky kernel.
	/// </summary>
	public sealed class SPHSimulationSolver : IFluidSolver, IFluidTreeQueryCallback
	{
		private Fluid m_Fluid;
		private bool m_Enabled = true;
		private int m_ProxyCount;
		private float m_SmoothingDistance;
		private float m_SmoothingDistanceSq;
		private float m_Poly6Kernel;
		private float m_SpikyKernel;
		private Vector3 m_BoundsMin;
		private Vector3 m_BoundsMax;
		private Vector3[] m_Forces = new Vector3[0];

		private int m_QueryID;
		private int m_QueryStamp;
		private Vector3 m_QueryPosition;
		private int[] m_QueryNeighbors;
		private int m_QueryCount;

		public SPHSimulationSolver(Fluid fluid)
		{
			m_Fluid = fluid;
		}

		/// <summary>
		/// Gets or sets whether the solver moves the particles.
		/// </summary>
		public bool enabled
		{
			get
			{
				return m_Enabled;
			}
			set
			{
				m_Enabled = value;
			}
		}

		/// <summary>
		/// Sets the kernels for the fluid's smoothing distance.
		/// </summary>
		public void SetCellSpace(Fluid fluid)
		{
			float h = fluid.smoothingDistance;
			m_SmoothingDistance = h;
			m_SmoothingDistanceSq = h * h;
			m_Poly6Kernel = (float)(315.0 / (64.0 * Math.PI * Math.Pow(h, 9)));
			m_SpikyKernel = (float)(45.0 / (Math.PI * Math.Pow(h, 6)));
		}

		/// <summary>
		/// Files the pool in the broad phase: proxy i is pool slot i. Slots the broad phase lacks
		/// are added in order, and live particles' proxies move to their positions.
		/// </summary>
		public void Synchronize()
		{
			var broadPhase = m_Fluid._broadPhase;
			var particles = m_Fluid._particles;
			if (broadPhase == null)
			{
				return;
			}
			// A shrunk pool took its proxies beyond the new size with it.
			m_ProxyCount = Math.Min(m_ProxyCount, particles.Count);
			for (; m_ProxyCount < particles.Count; m_ProxyCount++)
			{
				Vector3 position = particles[m_ProxyCount]._position;
				broadPhase.AddProxy(ref position);
			}
			for (int i = 0; i < particles.Count; i++)
			{
				if (particles[i].enabled)
				{
					Vector3 position = particles[i]._position;
					broadPhase.MoveProxy(i, ref position);
				}
			}
		}

		/// <summary>
		/// Sets up the frame from the fluid's current settings: the broad phase, the kernels and
		/// the boundary, which is the broad phase volume less the particle skin.
		/// </summary>
		public void StartSolverFrame(ref FluvioTimeStep timeStep)
		{
			if (m_Fluid._broadPhase != null)
			{
				m_Fluid._broadPhase.Initialize(m_Fluid);
			}
			SetCellSpace(m_Fluid);
			float half = m_Fluid.broadPhaseSize * 0.5f - m_Fluid.particleSkinWidth;
			Vector3 center = m_Fluid.cachedTransform.position + m_Fluid.broadPhaseOffset;
			m_BoundsMin = center - new Vector3(half, half, half);
			m_BoundsMax = center + new Vector3(half, half, half);
			Array.Resize(ref m_Forces, m_Fluid._particles.Count);
		}

		/// <summary>
		/// Keeps in each live particle's neighbours the other live particles within the
		/// smoothing distance, at most maxInteractions.
		/// </summary>
		public void FindNeighbors()
		{
			var broadPhase = m_Fluid._broadPhase;
			var particles = m_Fluid._particles;
			if (broadPhase == null)
			{
				return;
			}
			for (int i = 0; i < particles.Count; i++)
			{
				FluidParticle particle = particles[i];
				if (!particle.enabled)
				{
					continue;
				}
				m_QueryID = i;
				m_QueryStamp++;
				m_QueryPosition = particle._position;
				m_QueryNeighbors = particle._neighbors;
				m_QueryCount = 0;
				broadPhase.Query(this, ref m_QueryPosition, m_SmoothingDistance);
				particle._neighborCount = m_QueryCount;
				particles[i] = particle;
			}
			m_Fluid._neighborSearchTime = FluidProfiler.StopwatchTime();
		}

		/// <summary>
		/// Takes one proxy the query found; the stamp keeps a proxy filed twice from counting
		/// twice. Returns false once the neighbour array is full.
		/// </summary>
		public bool FluidTreeQueryCallback(int proxyID)
		{
			var particles = m_Fluid._particles;
			FluidParticle other = particles[proxyID];
			if (proxyID == m_QueryID || !other.enabled || other._lastQuery == m_QueryStamp)
			{
				return true;
			}
			other._lastQuery = m_QueryStamp;
			particles[proxyID] = other;
			if ((other._position - m_QueryPosition).sqrMagnitude <= m_SmoothingDistanceSq)
			{
				m_QueryNeighbors[m_QueryCount++] = proxyID;
			}
			return m_QueryCount < m_QueryNeighbors.Length;
		}

		/// <summary>
		/// Works out density, pressure and the SPH forces afresh from the current positions.
		/// </summary>
		public void Solve(ref FluvioTimeStep timeStep)
		{
			if (!m_Enabled)
			{
				return;
			}
			var particles = m_Fluid._particles;
			float mass = m_Fluid.particleMass;
			float h = m_SmoothingDistance;
			float h2 = m_SmoothingDistanceSq;
			for (int i = 0; i < particles.Count; i++)
			{
				FluidParticle particle = particles[i];
				if (!particle.enabled)
				{
					continue;
				}
				float density = mass * m_Poly6Kernel * h2 * h2 * h2;
				for (int n = 0; n < particle._neighborCount; n++)
				{
					float r2 = (particles[particle._neighbors[n]]._position - particle._position).sqrMagnitude;
					if (r2 < h2)
					{
						density += mass * m_Poly6Kernel * (h2 - r2) * (h2 - r2) * (h2 - r2);
					}
				}
				particle._density = Mathf.Max(density, m_Fluid.minimumDensity);
				particle._pressure = m_Fluid.gasConstant * (particle._density - m_Fluid.initialDensity);
				particles[i] = particle;
			}
			m_Fluid._densityAndPressureTime = FluidProfiler.StopwatchTime();

			for (int i = 0; i < particles.Count; i++)
			{
				FluidParticle particle = particles[i];
				if (!particle.enabled)
				{
					continue;
				}
				Vector3 force = Vector3.zero;
				for (int n = 0; n < particle._neighborCount; n++)
				{
					FluidParticle other = particles[particle._neighbors[n]];
					Vector3 r = particle._position - other._position;
					float distance = r.magnitude;
					if (distance >= h || distance == 0f)
					{
						continue;
					}
					float kernel = m_SpikyKernel * (h - distance);
					force = force + r * (mass * (particle._pressure + other._pressure) / (2f * other._density) * kernel * (h - distance) / distance);
					force = force + (other._velocity - particle._velocity) * (m_Fluid.viscosity * mass / other._density * kernel);
				}
				m_Forces[i] = force * (mass / particle._density) + m_Fluid.interactiveForce;
			}
			m_Fluid._sphTime = FluidProfiler.StopwatchTime();
		}

		/// <summary>
		/// Velocity from the forces and gravity over one iteration's step, scaled down by damping
		/// and kept within the velocity limit, then position; the boundary holds the particles.
		/// </summary>
		public void IntegrateVelocities(ref FluvioTimeStep timeStep, ref Vector3 gravity)
		{
			if (!m_Enabled)
			{
				return;
			}
			var particles = m_Fluid._particles;
			float dt = timeStep.solverDeltaTime;
			float limit = m_Fluid.velocityLimit;
			float dampen = m_Fluid.velocityDampen;
			for (int i = 0; i < particles.Count; i++)
			{
				FluidParticle particle = particles[i];
				if (!particle.enabled)
				{
					continue;
				}
				Vector3 velocity = (particle._velocity + ((particle._force + m_Forces[i]) * m_Fluid._invMass + gravity) * dt) * (1f - m_Fluid.damping);
				velocity = new Vector3(Mathf.Clamp(velocity.x, -limit, limit), Mathf.Clamp(velocity.y, -limit, limit), Mathf.Clamp(velocity.z, -limit, limit));
				Vector3 position = particle._position + velocity * dt;
				KeepInside(ref position.x, ref velocity.x, m_BoundsMin.x, m_BoundsMax.x, dampen);
				KeepInside(ref position.y, ref velocity.y, m_BoundsMin.y, m_BoundsMax.y, dampen);
				KeepInside(ref position.z, ref velocity.z, m_BoundsMin.z, m_BoundsMax.z, dampen);
				particle._velocity = velocity;
				particle._position = position;
				particles[i] = particle;
			}
		}

		/// <summary>
		/// Clears the forces that attractors and spawning added this frame.
		/// </summary>
		public void ClearForces()
		{
			var particles = m_Fluid._particles;
			for (int i = 0; i < particles.Count; i++)
			{
				FluidParticle particle = particles[i];
				particle._force = Vector3.zero;
				particles[i] = particle;
			}
		}

		/// <summary>
		/// Holds one axis within the boundary; the velocity into the wall loses the dampen share.
		/// </summary>
		private static void KeepInside(ref float position, ref float velocity, float min, float max, float dampen)
		{
			if (position < min)
			{
				position = min;
				velocity = velocity < 0f ? velocity - velocity * dampen : velocity;
			}
			else if (position > max)
			{
				position = max;
				velocity = velocity > 0f ? velocity - velocity * dampen : velocity;
			}
		}
	}
}
