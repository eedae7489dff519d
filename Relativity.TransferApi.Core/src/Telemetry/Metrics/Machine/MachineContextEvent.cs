/*
 * Turns a machine context snapshot into a telemetry event whose dimension keys follow the GarmeVex
 * attribute names. The constructor maps host, OS, runtime, processor and network details first. It
 * adds file-system details only when drive information is present. It reports the same kind of
 * data as LegacyMachineContextEvent but with schema keys and no retention flag.
 */
using System;

using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.Machine
{
	internal class MachineContextEvent : TelemetryItem, ITelemetryEvent
	{
		/// <summary>
		/// The dimension keys use the names of the GarmeVex schema, so renaming them breaks schema
		/// matching.
		/// </summary>
		public MachineContextEvent(Guid correlationId, DateTime timestamp, MachineContext machineContext)
			: base(correlationId, timestamp)
		{
			this.AddDimension("host.name", machineContext.MachineName);
			this.AddDimension("os.type", machineContext.OSPlatform);
			this.AddDimension("os.version", machineContext.OSVersion);
			this.AddDimension("host.arch", machineContext.OSArchitecture);
			this.AddDimension("process.runtime.version", machineContext.FrameworkVersion);
			this.AddDimension("process.runtime.name", machineContext.FrameworkDescription);
			this.AddDimension("host.cpu_count", machineContext.ProcessorCount);
			this.AddDimension("process.arch", machineContext.ProcessArchitecture);
			this.AddDimension("net.interface_type", machineContext.NetworkInterfaces);

			// Without drive information, no system.filesystem dimensions are added. The
			// constructor also skips dereferencing a null object.
			if (machineContext.DriveInformation != null)
			{
				AddDriveInformation(machineContext.DriveInformation);
			}
		}

        /// <summary>
        /// DisplayName is not overridden here, so whatever the TelemetryItem base supplies is used.
        /// </summary>
        public override string Name => "MachineContext";

        /// <summary>
        /// Drive percentages are not sent, only the type, format and three byte counts.
        /// </summary>
        private void AddDriveInformation(DriveInformation driveInformation)
		{
			this.AddDimension("system.filesystem.mount_type", driveInformation.DriveType);
			this.AddDimension("system.filesystem.type", driveInformation.DriveFormat);
			// Byte counts go out as strings rather than numbers, which differs from the legacy
			// event's raw values.
			this.AddDimension("system.filesystem.total_bytes", driveInformation.TotalSize.ToString());
			this.AddDimension("system.filesystem.free_bytes", driveInformation.TotalFreeSpace.ToString());
			this.AddDimension("system.filesystem.available_free_bytes", driveInformation.AvailableFreeSpace.ToString());
		}
	}
}
