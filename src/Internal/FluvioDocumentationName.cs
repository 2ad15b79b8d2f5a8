using System;

namespace BrireTix.FluvioInternal
{
	/// <summary>
	/// Names the documentation page of a type, for <see cref="BrireTix.Fluvio.VersionInfo" />.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class FluvioDocumentationName : Attribute
	{
		/// <summary>
		/// The full type name the documentation uses.
		/// </summary>
		public readonly string name;

		public FluvioDocumentationName(string name)
		{
			this.name = name;
		}
	}
}
