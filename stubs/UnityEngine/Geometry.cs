// A plain stand-in for the Unity engine: bounds, rectangles, planes, colours and Mathf.
using System;

namespace UnityEngine
{
	/// <summary>
	/// An axis-aligned box.
	/// </summary>
	public struct Bounds
	{
		private Vector3 m_Center;
		private Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } }
		public Vector3 extents { get { return m_Extents; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		/// <summary>
		/// Grows the box to hold the other one too.
		/// </summary>
		public void Encapsulate(Bounds bounds)
		{
			Vector3 min = Vector3.Min(this.min, bounds.min);
			Vector3 max = Vector3.Max(this.max, bounds.max);
			m_Center = (min + max) * 0.5f;
			m_Extents = (max - min) * 0.5f;
		}

		public override string ToString()
		{
			return "Center: " + m_Center + ", Extents: " + m_Extents;
		}
	}

	/// <summary>
	/// A 2D rectangle.
	/// </summary>
	public struct Rect
	{
		public Rect(float x, float y, float width, float height)
		{
			xMin = x;
			yMin = y;
			this.width = width;
			this.height = height;
		}

		public float xMin { get; set; }
		public float yMin { get; set; }
		public float width { get; set; }
		public float height { get; set; }
	}

	/// <summary>
	/// A plane: the points p with Dot(normal, p) + distance = 0; its normal points inwards.
	/// </summary>
	public struct Plane
	{
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}

	/// <summary>
	/// An RGBA colour.
	/// </summary>
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
	}

	/// <summary>
	/// Float math.
	/// </summary>
	public static class Mathf
	{
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
	}
}
