using UnityEngine;
using BrireTix.FluvioInternal;

namespace BrireTix.Fluvio.Plugins
{
	/// <summary>
	/// A behaviour that a fluid starts, stops and drives.
	/// </summary>
	[FluvioDocumentationName("BrireTix.Fluvio.Plugins.FluidPlugin")]
	public class FluidPlugin : FluvioBase
	{
		private Fluid m_Fluid;

		internal int _pluginID;

		/// <summary>
		/// Gets the fluid this plugin is added to, or null.
		/// </summary>
		public Fluid fluid
		{
			get
			{
				return m_Fluid;
			}
			internal set
			{
				m_Fluid = value;
			}
		}
	}
}
