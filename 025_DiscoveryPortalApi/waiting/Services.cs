// Temporary holder, not a file of the program: src/Services.cs (and Program.cs, which calls it)
// wait for 002, because Services.ConfigureServices calls 004's AddJobInfrastructure, which waits
// for 002. Startup and PortalLoggerFactory read Services.ServiceProvider, so this holds it for
// whoever builds the services meanwhile (the tests). Delete this file when Services.cs comes back in.
using System;

namespace DiscoveryPortal.Api
{
	internal class Services
	{
		public static IServiceProvider ServiceProvider { get; internal set; }
	}
}
