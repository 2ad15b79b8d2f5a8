// A plain stand-in for the Unity engine: the renderer parts, which draw nothing.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A camera. The stand-in renders nothing.
	/// </summary>
	public sealed class Camera : Behaviour
	{
	}

	/// <summary>
	/// A shader.
	/// </summary>
	public sealed class Shader : Object
	{
	}

	/// <summary>
	/// A material built from shader source.
	/// </summary>
	public sealed class Material : Object
	{
		public Material(string contents)
		{
			shader = new Shader();
		}

		public Shader shader { get; private set; }

		public bool SetPass(int pass)
		{
			return true;
		}
	}

	/// <summary>
	/// Shows an object with its materials.
	/// </summary>
	public class Renderer : Component
	{
		public Material[] sharedMaterials { get; set; } = new Material[1];

		public Material[] materials
		{
			get { return sharedMaterials; }
			set { sharedMaterials = value; }
		}

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { sharedMaterials = new Material[] { value }; }
		}

		public Material material
		{
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}
	}

	/// <summary>
	/// Holds particles for display.
	/// </summary>
	public sealed class ParticleSystem : Component
	{
		/// <summary>
		/// One particle of the system.
		/// </summary>
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
		}

		private Particle[] m_Particles = new Particle[0];

		public int particleCount { get { return m_Particles.Length; } }

		/// <summary>
		/// Copies the particles into the array, as many as fit, and returns how many.
		/// </summary>
		public int GetParticles(Particle[] particles)
		{
			int count = Math.Min(particles.Length, m_Particles.Length);
			Array.Copy(m_Particles, particles, count);
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles = new Particle[size];
			Array.Copy(particles, m_Particles, size);
		}
	}

	/// <summary>
	/// Immediate-mode drawing. The stand-in draws nothing.
	/// </summary>
	public static class GL
	{
		public const int LINES = 1;

		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color color) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	/// <summary>
	/// Scene-view drawing. The stand-in draws nothing.
	/// </summary>
	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	/// <summary>
	/// View tests.
	/// </summary>
	public static class GeometryUtility
	{
		/// <summary>
		/// The stand-in's camera has no frustum: it returns no planes, so everything is in view.
		/// </summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			return new Plane[0];
		}

		/// <summary>
		/// True unless the box lies wholly behind one of the planes.
		/// </summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane plane in planes)
			{
				Vector3 n = plane.normal;
				Vector3 e = bounds.extents;
				float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
				if (Vector3.Dot(n, bounds.center) + plane.distance + reach < 0f)
				{
					return false;
				}
			}
			return true;
		}
	}
}
