/*
 * Starts the portal process: ensures a machine config file exists, parses arguments, builds the
 * service container, starts logging, removes an old shortcut, then hosts the OWIN web app on
 * localhost and runs the job runner inside it. The order matters because ConfigureServices loads
 * the config file, and both logging setup and Startup read Services.ServiceProvider. The web app
 * is disposed as soon as the job runner's Start call returns. Cancel triggers the token handed to
 * that runner.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Common;
using DiscoveryPortal.Jobs;

using VELMELIA.Logging;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Owin.Hosting;




namespace DiscoveryPortal.Api
{
	public class Program
	{
		private static readonly CommandLineArgumentParser argParser = new CommandLineArgumentParser();
		internal static PortalLoggerFactory LoggerFactory = new PortalLoggerFactory();
		private static DirectoryPath ApplicationPath => PathUtils.GetDirectory(Assembly.GetExecutingAssembly().Location);
		private static CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

		public static void Cancel()
		{
			CancellationTokenSource.Cancel();
		}

		/// <summary>
		/// On first run, copies the default config shipped beside the executable into the machine
		/// data location. An existing file is left alone. If any step fails, an empty JSON object
		/// is written instead, so the required JSON load in Services still finds a file.
		/// </summary>
		private static void InitializeConfiguration()
		{
			try
			{
				if (!Paths.MachineConfigFile.Exists)
				{
					var defaultFile = Paths.MachineConfigFile.FileName;
					var sourcePath = ApplicationPath.ToFile(defaultFile);
					Paths.MachineConfigFile.Directory.EnsureExists();
					sourcePath.CopyTo(Paths.MachineConfigFile);
				}
			}
			catch (Exception)
			{
				WriteDefault();
			}
		}

		/// <summary>
		/// Runs after logging starts, so a failure to delete the all-users desktop shortcut is
		/// logged as a warning and startup continues.
		/// </summary>
		private static void RemoveOldDesktopShortcut()
		{
			try
			{
				string commonDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
				string discoveryPortalDesktopShortcutPath = Path.Combine(commonDesktopPath,"PriviDor Discovery Portal.lnk");
				if (File.Exists(discoveryPortalDesktopShortcutPath))
				{
					File.Delete(discoveryPortalDesktopShortcutPath);
				}
			}
			catch (Exception ex)
			{
				Log.Warning("Could not to remove the old desktop shortcut :" + ex.Message);
			}
		}

		private static void Main(string[] args)
		{
			InitializeConfiguration();

			// Parse the command line
			argParser.Parse(args);
			Services.ConfigureServices(new PortalApplicationConfiguration
			{
				DevMode = argParser.DevMode
			});
			LoggerFactory.InitializeLogging();
			RemoveOldDesktopShortcut();

			var url = $"http://localhost:{argParser.Port}/";

			using (WebApp.Start<Startup>(url))
			{
				#region Logger
				Log.Info($"Started host at {url}");
				#endregion

				// Give owin some time to properly Start
				Thread.Sleep(TimeSpan.FromSeconds(2));

				var jobProcess = Services.ServiceProvider.GetService<IJobRunnerProcess>();
				jobProcess.Start(CancellationTokenSource.Token);
			}
		}

		private static void WriteDefault()
		{
			Paths.MachineConfigFile.WriteAllText("{}");
		}
	}
}
