/*
 * Pins the version, license and link strings of VersionInfo, and the rule that maps a component
 * type to its manual pages.
 */
using BrireTix.Fluvio;
using BrireTix.Fluvio.Attractors;
using BrireTix.Fluvio.Emitters;
using BrireTix.Fluvio.Plugins;
using Xunit;

namespace Fluvio.Tests
{
	public class VersionInfoTests
	{
		[Fact]
		public void VersionAndLinksFollowTheConstants()
		{
			Assert.Equal("2.2.0f2", VersionInfo.version);
			Assert.Equal("Fluvio Standard", VersionInfo.license);
			Assert.Equal("content/2866", VersionInfo.ContentLink());
			Assert.EndsWith("/archives/2.2.0f2.zip", VersionInfo.ArchiveUrl());
			Assert.StartsWith("http", VersionInfo.SupportForumUrl());
			// By default both URLs are prefixed with ReferenceManualUrl, while passing false gives
			// just the page name.
			Assert.Equal(VersionInfo.ReferenceManualUrl() + "fluid.html", VersionInfo.ComponentUrl(typeof(Fluid)));
			Assert.Equal(VersionInfo.ReferenceManualUrl() + "class_brire_tix_1_1_fluvio_1_1_fluid.html", VersionInfo.ScriptingUrl(typeof(Fluid)));
			Assert.Equal("fluid.html", VersionInfo.ComponentUrl(typeof(Fluid), false));
			Assert.Equal("class_brire_tix_1_1_fluvio_1_1_fluid.html", VersionInfo.ScriptingUrl(typeof(Fluid), false));
			foreach (var (type, page) in new[] { (typeof(FluidEmitter), "fluid_emitter"), (typeof(FluidAttractor), "fluid_attractor"),
				(typeof(FluidPlugin), "fluid_plugin"), (typeof(FluidParticleRenderer), "fluid_particle_renderer") })
			{
				// For fluid_emitter the component page is fluidemitter.html, and the scripting
				// page ends in _1_1_fluid_emitter.html.
				Assert.Equal(page.Replace("_", "") + ".html", VersionInfo.ComponentUrl(type, false));
				Assert.EndsWith("_1_1_" + page + ".html", VersionInfo.ScriptingUrl(type, false));
			}
			// FluidParticle is not mapped, so both lookups return null.
			Assert.Null(VersionInfo.ComponentUrl(typeof(FluidParticle)));
			Assert.Null(VersionInfo.ScriptingUrl(typeof(FluidParticle)));
		}
	}
}
