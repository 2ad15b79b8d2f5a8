using System.Diagnostics;

namespace BrireTix.Fluvio
{
	/// <summary>
	/// Times the phases of a fluid's frame.
	/// </summary>
	public static class FluidProfiler
	{
		private static readonly Stopwatch m_Stopwatch = Stopwatch.StartNew();

		/// <summary>
		/// Returns the milliseconds since the last call.
		/// </summary>
		public static double StopwatchTime()
		{
			double time = m_Stopwatch.Elapsed.TotalMilliseconds;
			m_Stopwatch.Restart();
			return time;
		}
	}
}
