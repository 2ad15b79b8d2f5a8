using System;
using UnityEngine;

namespace BrireTix.Fluvio.ObjectModel
{
	/// <summary>
	/// An object that can be reset.
	/// </summary>
	public interface IResettable
	{
		void ResetObject();
	}

	/// <summary>
	/// Receives the proxies a broad phase query finds. Returning false ends the query.
	/// </summary>
	public interface IFluidTreeQueryCallback
	{
		bool FluidTreeQueryCallback(int proxyID);
	}

	/// <summary>
	/// Files a fluid's particles as proxies so that their neighbours can be found.
	/// </summary>
	public interface IFluidBroadPhase : IDisposable
	{
		bool isDirty { get; }
		void Initialize(Fluid fluid);
		int AddProxy(ref Vector3 position);
		void RemoveProxy(int ID);
		void MoveProxy(int ID, ref Vector3 position);
		void Rebalance();
		void SetCapacity(int count);
		void Query(IFluidTreeQueryCallback callback, ref Vector3 position, float radius);
		int DrawDebug(Camera camera);
	}

	/// <summary>
	/// Moves a fluid's particles; the fluid drives it once a frame.
	/// </summary>
	public interface IFluidSolver
	{
		bool enabled { get; set; }
		void Synchronize();
		void StartSolverFrame(ref FluvioTimeStep timeStep);
		void FindNeighbors();
		void Solve(ref FluvioTimeStep timeStep);
		void IntegrateVelocities(ref FluvioTimeStep timeStep, ref Vector3 gravity);
		void ClearForces();
		void SetCellSpace(Fluid fluid);
	}
}
