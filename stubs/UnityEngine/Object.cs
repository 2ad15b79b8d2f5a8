// A plain stand-in for the Unity engine: the base of every engine object, with Unity's null rules.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Flags that keep an object out of the scene's saving and display.
	/// </summary>
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideAndDontSave = 61
	}

	/// <summary>
	/// An engine object. As in Unity, a destroyed object is false and equals null.
	/// </summary>
	public class Object
	{
		private string m_Name;
		internal bool _destroyed;

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public static implicit operator bool(Object obj)
		{
			return !IsNull(obj);
		}

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
			{
				return IsNull(a) && IsNull(b);
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		private static bool IsNull(Object obj)
		{
			return ReferenceEquals(obj, null) || obj._destroyed;
		}

		/// <summary>
		/// Destroys the object. The stand-in does it at once, as DestroyImmediate does.
		/// </summary>
		public static void Destroy(Object obj)
		{
			DestroyImmediate(obj);
		}

		/// <summary>
		/// Destroys the object at once: a GameObject takes its components with it, and each
		/// component's OnDestroy runs where its class has one.
		/// </summary>
		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
			{
				return;
			}
			obj._destroyed = true;
			var gameObject = obj as GameObject;
			if (!ReferenceEquals(gameObject, null))
			{
				GameObject._scene.Remove(gameObject);
				foreach (Component component in gameObject._components.ToArray())
				{
					DestroyImmediate(component);
				}
			}
			var destroyed = obj as Component;
			if (!ReferenceEquals(destroyed, null))
			{
				destroyed.gameObject._components.Remove(destroyed);
				destroyed.Call("OnDestroy");
			}
		}

		/// <summary>
		/// Returns the live components of that type in the scene, in an array of that type.
		/// </summary>
		public static Object[] FindSceneObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject gameObject in GameObject._scene)
			{
				foreach (Component component in gameObject._components)
				{
					if (type.IsInstanceOfType(component))
					{
						found.Add(component);
					}
				}
			}
			var result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}
	}
}
