/*
 * Snapshot of host details for telemetry: operating system platform, version and architecture,
 * runtime version and description, processor count, process architecture, network interfaces,
 * drive information and machine name. Every value is passed to the constructor and exposed through
 * get-only properties; nothing here reads them from the machine, so the caller decides how each is
 * gathered.
 */
using Relativity.TransferApi.Core.Dto;
using System.Runtime.InteropServices;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal class MachineContext
	{
		/// <summary>
		/// No argument is checked; null strings or versions are stored as given.
		/// </summary>
		public MachineContext(
			OSPlatform osPlatform,
			System.Version osVersion, 
			string osArchitecture,
			System.Version frameworkVersion,
			string frameworkDescription,
			int processorCount,
			string processArchitecture,
			string networkInterfaces,
			DriveInformation driveInformation,
			string machineName)
		{
			OSPlatform = osPlatform;
			OSVersion = osVersion;
			OSArchitecture = osArchitecture;
			FrameworkVersion = frameworkVersion;
			FrameworkDescription = frameworkDescription;
			ProcessorCount = processorCount;
			ProcessArchitecture = processArchitecture;
			NetworkInterfaces = networkInterfaces;
			DriveInformation = driveInformation;
			MachineName = machineName;
		}

		public OSPlatform OSPlatform { get; }
		public System.Version OSVersion { get; }
		public string OSArchitecture { get; }
		public System.Version FrameworkVersion { get; }
		public string FrameworkDescription { get; }
		public int ProcessorCount { get; }
		public string ProcessArchitecture { get; }
		public string NetworkInterfaces { get; }
		public DriveInformation DriveInformation { get; }
		public string MachineName { get; }
	}
}
