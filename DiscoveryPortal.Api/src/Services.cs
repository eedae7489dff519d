/*
 * Builds the process-wide service provider from the startup options, the machine JSON
 * configuration, the exported controllers, hubs, managers, settings readers and API
 * implementations. It then hands the provider to SignalR and sets JSON converters. ServiceProvider
 * stays null until this runs, so logging setup and Startup depend on it being called first.
 */
using System;
using System.Linq;
using System.Web.Http.Controllers;

using Microsoft.AspNet.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using DiscoveryPortal.Api.Controllers;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Infrastructure;
using DiscoveryPortal.Jobs;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.RelativityToIxvaro;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.LoadFile;

namespace DiscoveryPortal.Api
{
	internal class Services
	{
		public static IServiceProvider ServiceProvider { get; private set; }

		public static void ConfigureServices(PortalApplicationConfiguration portalApplicationConfiguration)
		{
			var serviceCollection = new ServiceCollection();
			serviceCollection.AddSingleton(portalApplicationConfiguration);

			// The file is required (optional false) and reloads on change, so Build throws if it
			// is missing; Program creates it beforehand.
			var configurationBuilder = new ConfigurationBuilder()
				.SetBasePath(Paths.MachineDataDirectory.FullPath)
				.AddJsonFile(Paths.MachineConfigFile.FileName, false, true);

			serviceCollection.AddSingleton<IConfiguration>(configurationBuilder.Build());

			// Selects concrete, non-generic exported types that implement IHttpController or whose
			// name ends in Controller, ignoring case.
			serviceCollection.AddControllersAsServices(typeof(Startup).Assembly
				.GetExportedTypes()
				.Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition)
				.Where(t => typeof(IHttpController).IsAssignableFrom(t) || t.Name.EndsWith("Controller", StringComparison.OrdinalIgnoreCase)));

			serviceCollection.AddTransient<IxvaroManager>();
			serviceCollection.AddTransient<LoadFileManager>();
			serviceCollection.AddTransient<JobHub>();
			serviceCollection.AddTransient<LogHub>();
			serviceCollection.AddTransient<WranglerHub>();

			// One serializer is shared as a singleton, so SignalR's own types keep their names and
			// everything else is camel-cased.
			var jsonSerializer = Newtonsoft.Json.JsonSerializer.Create(new Newtonsoft.Json.JsonSerializerSettings
			{
				ContractResolver = new SignalRContractResolver()
			});
			serviceCollection.AddSingleton(jsonSerializer);

			// ApplicationConfigurationManager backs five settings-reader interfaces, and as
			// transient registrations each resolve gets its own instance.
			serviceCollection.AddTransient<IJobRunnerSettingsReader, ApplicationConfigurationManager>();
			serviceCollection.AddTransient<IReviewConnectionSettingsReader, ApplicationConfigurationManager>();
			serviceCollection.AddTransient<IReviewUploadSettingsReader, ApplicationConfigurationManager>();
			serviceCollection.AddTransient<IIxvaroToRelativityJobSettingsReader, ApplicationConfigurationManager>();
			serviceCollection.AddTransient<IRelativityToIxvaroJobSettingsReader, ApplicationConfigurationManager>();

            serviceCollection.AddTransient<IJsonConvert, JsonConvert>();
			serviceCollection.AddTransient<IImageConvert, ImageConvert>();
			serviceCollection.AddTransient<IIxvaroExporter, DiscoveryPortal.Ixvaro.Api.IxvaroExporter>();
			serviceCollection.AddTransient<IIxvaroImporter, DiscoveryPortal.Ixvaro.Api.IxvaroImporter>();
			serviceCollection.AddTransient<IxvaroToRelativitySettingsManager>();

			// Registration for when using LocalProcess
			serviceCollection.AddTransient<IIxvaroApi, DiscoveryPortal.Ixvaro.Api.IxvaroApi>();
			serviceCollection.AddTransient<IIxvaroJobApi, DiscoveryPortal.Ixvaro.Api.IxvaroApi>();

			serviceCollection.AddPortalInfrastructure();
			serviceCollection.AddJobInfrastructure();

			var serviceProvider = serviceCollection.BuildServiceProvider();

			// SignalR now resolves hubs and the serializer from this provider first, falling back
			// to its defaults.
			GlobalHost.DependencyResolver = new SignalRDependencyResolver(serviceProvider);
			GlobalHost.Configuration.DisconnectTimeout = TimeSpan.FromSeconds(6);
		    InfrastuctureJsonConverters.AddInfrastructureConverters(JsonManager.JsonSerializerOptions);
            JobsJsonConverters.AddJobConverters(JsonManager.JsonSerializerOptions);

			// Assigned last, so the property is set only once every registration and global
			// setting above is in place.
			ServiceProvider = serviceProvider;
		}
	}
}
