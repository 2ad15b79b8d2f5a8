// A plain stand-in for the Unity engine: the host's part, which plays frames and resumes coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Plays the scene frame by frame, as the engine does. This call is the stand-in's own.
	/// </summary>
	public static class Host
	{
		private sealed class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public float wakeTime;
		}

		private static readonly List<Routine> m_Routines = new List<Routine>();

		/// <summary>
		/// Plays one frame: the step goes into Time, FixedUpdate runs on every live enabled
		/// behaviour, coroutines whose wait has elapsed resume, then LateUpdate runs.
		/// </summary>
		public static void PlayFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Broadcast("FixedUpdate");
			foreach (Routine routine in m_Routines.ToArray())
			{
				if (Time.time >= routine.wakeTime)
				{
					m_Routines.Remove(routine);
					if (routine.owner)
					{
						Resume(routine.owner, routine.body);
					}
				}
			}
			Broadcast("LateUpdate");
		}

		/// <summary>
		/// Runs OnDrawGizmos on every live enabled behaviour, as the editor does.
		/// </summary>
		public static void DrawGizmos()
		{
			Broadcast("OnDrawGizmos");
		}

		internal static void Resume(MonoBehaviour owner, IEnumerator body)
		{
			if (body.MoveNext())
			{
				var wait = body.Current as WaitForSeconds;
				m_Routines.Add(new Routine { owner = owner, body = body, wakeTime = Time.time + (wait != null ? wait._seconds : 0f) });
			}
		}

		private static void Broadcast(string methodName)
		{
			foreach (GameObject gameObject in GameObject._scene.ToArray())
			{
				foreach (Component component in gameObject._components.ToArray())
				{
					var behaviour = component as MonoBehaviour;
					if (behaviour && behaviour.enabled)
					{
						behaviour.Call(methodName);
					}
				}
			}
		}
	}

	/// <summary>
	/// The frame's time.
	/// </summary>
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	/// <summary>
	/// Suspends a coroutine for the given time.
	/// </summary>
	public sealed class WaitForSeconds
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds)
		{
			_seconds = seconds;
		}
	}
}
