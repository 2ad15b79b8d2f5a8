using UnityEngine;

namespace BrireTix.Fluvio
{
	/// <summary>
	/// The base behaviour of fluids, emitters, attractors and plugins.
	/// </summary>
	public abstract class FluvioBase : MonoBehaviour
	{
		private Transform m_CachedTransform;

		/// <summary>
		/// Gets the transform, cached on first use.
		/// </summary>
		public Transform cachedTransform
		{
			get
			{
				if (!m_CachedTransform)
				{
					m_CachedTransform = transform;
				}
				return m_CachedTransform;
			}
		}
	}
}
