using UnityEngine;
using BrireTix.Fluvio.Emitters;

namespace BrireTix.Fluvio
{
	/// <summary>
	/// A particle of a fluid's pool. The fluid copies it in and out of its pool.
	/// </summary>
	public struct FluidParticle
	{
		internal int _proxyID;
		internal int _lastQuery;
		internal int[] _neighbors;
		internal int _neighborCount;
		internal FluidEmitter _emitter;
		internal int _renderFrame;
		internal Vector3 _position;
		internal Vector3 _velocity;
		internal Vector3 _force;
		internal float _density;
		internal float _pressure;
		internal float _smoothingDistance;

		/// <summary>
		/// Gets whether the particle is live: an emitter spawned it and nobody despawned it yet.
		/// </summary>
		public bool enabled
		{
			get
			{
				return _emitter;
			}
		}

		/// <summary>
		/// Gets or sets the particle's position. Put an updated copy back with the fluid's SetParticle.
		/// </summary>
		public Vector3 position
		{
			get
			{
				return _position;
			}
			set
			{
				_position = value;
			}
		}

		/// <summary>
		/// Gets or sets the particle's velocity. Put an updated copy back with the fluid's SetParticle.
		/// </summary>
		public Vector3 velocity
		{
			get
			{
				return _velocity;
			}
			set
			{
				_velocity = value;
			}
		}

		/// <summary>
		/// Makes the particle live at the position, starting to move with the force.
		/// </summary>
		internal void Initialize(FluidEmitter emitter, ref Vector3 position, ref Vector3 force)
		{
			_emitter = emitter;
			_position = position;
			_velocity = Vector3.zero;
			_force = force;
			_smoothingDistance = emitter.fluid.smoothingDistance;
		}
	}
}
