namespace BrireTix.Fluvio
{
	/// <summary>
	/// A frame's time step, split over the solver's iterations.
	/// </summary>
	public struct FluvioTimeStep
	{
		/// <summary>
		/// The frame's step, in seconds.
		/// </summary>
		public readonly float deltaTime;

		/// <summary>
		/// How many solver iterations share the frame.
		/// </summary>
		public readonly int solverIterations;

		/// <summary>
		/// The step of one solver iteration.
		/// </summary>
		public readonly float solverDeltaTime;

		public FluvioTimeStep(float deltaTime, int solverIterations)
		{
			this.deltaTime = deltaTime;
			this.solverIterations = solverIterations;
			solverDeltaTime = deltaTime / solverIterations;
		}
	}
}
