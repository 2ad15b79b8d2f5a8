// A plain stand-in for the Unity engine: game objects and their components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// An object in the scene that holds components.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> _scene = new List<GameObject>();
		internal readonly List<Component> _components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			_scene.Add(this);
		}

		public int layer { get; set; }

		public Transform transform { get; private set; }

		/// <summary>
		/// Adds the component and wakes it: Awake, then OnEnable, where its class has them.
		/// </summary>
		public T AddComponent<T>() where T : Component
		{
			var component = (T)Activator.CreateInstance(typeof(T), true);
			component._gameObject = this;
			_components.Add(component);
			component.Call("Awake");
			component.Call("OnEnable");
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component component in _components)
			{
				if (component is T && component)
				{
					return (T)component;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// A part of a GameObject.
	/// </summary>
	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }

		public Transform transform { get { return _gameObject.transform; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public override string name
		{
			get { return _gameObject.name; }
			set { _gameObject.name = value; }
		}

		public T GetComponent<T>() where T : Component
		{
			return _gameObject.GetComponent<T>();
		}

		/// <summary>
		/// Runs the message of that name where the class has one, found by name as Unity does.
		/// </summary>
		internal void Call(string methodName)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (method != null)
			{
				method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}
	}

	/// <summary>
	/// A component that can be switched on and off.
	/// </summary>
	public class Behaviour : Component
	{
		private bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
	}

	/// <summary>
	/// The base of every script.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Runs the routine to its first yield; the host resumes it on later frames.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			Host.Resume(this, routine);
		}
	}

	/// <summary>
	/// The position of a GameObject.
	/// </summary>
	public sealed class Transform : Component
	{
		public Vector3 position { get; set; }
	}
}
