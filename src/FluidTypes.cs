using BrireTix.Fluvio.Emitters;

namespace BrireTix.Fluvio
{
	/// <summary>
	/// The axes a fluid simulates on: a plane for 2D, or all three.
	/// </summary>
	public enum FluidAxes
	{
		XY,
		XZ,
		YZ,
		Three
	}

	/// <summary>
	/// The broad phase a fluid files its particles in.
	/// </summary>
	public enum FluidBroadPhaseType
	{
		IndexGrid
	}

	/// <summary>
	/// Raised when a fluid resets.
	/// </summary>
	public delegate void ResetDelegate(Fluid fluid);

	/// <summary>
	/// Raised before and after a fluid's solve, with the frame's time step.
	/// </summary>
	public delegate void SolverDelegate(FluvioTimeStep timeStep);

	/// <summary>
	/// Raised when a fluid's particle pool changes size.
	/// </summary>
	public delegate void AllocationDelegate(int oldCount, int newCount);

	/// <summary>
	/// Raised for each particle an emitter emits.
	/// </summary>
	public delegate void FluidEmissionCallback(FluidEmitter emitter, FluidParticle particle);
}
