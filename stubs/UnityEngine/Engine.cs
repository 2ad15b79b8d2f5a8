// A plain stand-in for the Unity engine: logging, the application's state and physics settings.
using System;

namespace UnityEngine
{
	/// <summary>
	/// The console.
	/// </summary>
	public static class Debug
	{
		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	/// <summary>
	/// The running program: a player, not the editor.
	/// </summary>
	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
	}

	/// <summary>
	/// Physics settings: gravity and the layer collision matrix.
	/// </summary>
	public static class Physics
	{
		private static readonly bool[,] m_IgnoredLayers = new bool[32, 32];

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			m_IgnoredLayers[layer1, layer2] = ignore;
			m_IgnoredLayers[layer2, layer1] = ignore;
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return m_IgnoredLayers[layer1, layer2];
		}
	}
}
