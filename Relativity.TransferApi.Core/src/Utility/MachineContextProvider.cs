/*
 * Builds a MachineContext for a given node from the current machine and runtime. It covers OS
 * platform, version and bitness, runtime version and description, processor count, process
 * bitness, network interfaces, drive information for the node, and machine name. Nothing is
 * cached, so each GetContext call reads every value again. Only the network-interface and drive
 * lookups are guarded: if either throws, the error is logged and the context gets that type's
 * default value.
 */
using System;
using System.Runtime.InteropServices;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.Utility.Machine;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Core.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Core.Utility
{
	/// <inheritdoc cref="IMachineContextProvider"/>
	internal class MachineContextProvider : IMachineContextProvider
	{
		private readonly ILogger _logger;
		private readonly ICrossPlatform _crossPlatform;
		private readonly INetworkInterfaceInfoProvider _networkInterfaceInfoProvider;
		private readonly IDriveInformationProviderFactory _driveInformationProviderFactory;


        public MachineContextProvider(
			ILogger logger, 
			ICrossPlatform crossPlatform, 
			INetworkInterfaceInfoProvider networkInterfaceInfoProvider,
			IDriveInformationProviderFactory driveInformationProviderFactory)
		{
			_logger = logger;
			_crossPlatform = crossPlatform;
			_networkInterfaceInfoProvider = networkInterfaceInfoProvider;
			_driveInformationProviderFactory = driveInformationProviderFactory;
		}

		private OSPlatform OSPlatform => _crossPlatform.GetOSPlatform();
		private static Version OSVersion => Environment.OSVersion.Version;
		private static string OSArchitecture => GetOSArchitecture();
		private static string MachineName => Environment.MachineName;
		private static Version FrameworkVersion => Environment.Version;
		private static string FrameworkDescription => RuntimeInformation.FrameworkDescription ?? string.Empty;
		private static int ProcessorCount => Environment.ProcessorCount;
		private static string ProcessArchitecture => GetProcessArchitecture();
		private string NetworkInterfaces => GetNetworkInterfaces();

		/// <summary>
		/// Arguments follow the MachineContext constructor's order; drive information is the only
		/// value that depends on the node, and MachineName comes last.
		/// </summary>
		public MachineContext GetContext(INode node) =>
			new MachineContext(OSPlatform, OSVersion, OSArchitecture, FrameworkVersion, FrameworkDescription, ProcessorCount, ProcessArchitecture, NetworkInterfaces, GetDriveInformation(node), MachineName);

		private static string GetOSArchitecture() => Environment.Is64BitOperatingSystem ? Resources._64BitArchitecture : Resources._32BitArchitecture;
		
		private static string GetProcessArchitecture() => Environment.Is64BitProcess ? Resources._64BitArchitecture : Resources._32BitArchitecture;

		private string GetNetworkInterfaces()
		{
			return HandleError("NetworkInterfaces", () => _networkInterfaceInfoProvider.GetNetworkInterfaces());
		}

		private DriveInformation GetDriveInformation(INode node)
		{
			// A provider is created for this node on every call; an exception from either Create
			// or GetDriveInformation is logged and yields the default value.
			return HandleError("DriveInformation", () => _driveInformationProviderFactory.Create(node).GetDriveInformation());
		}

		private T HandleError<T>(string property, Func<T> func)
		{
			try
			{
				return func.Invoke();
			}
			catch (Exception e)
			{
				_logger.Error(e, $"Unable to get MachineContext.{property}");
			}

			// Reached only after a logged exception; the property name in the message, such as
			// MachineContext.DriveInformation, shows which lookup failed.
			return default(T);
		}
	}
}
