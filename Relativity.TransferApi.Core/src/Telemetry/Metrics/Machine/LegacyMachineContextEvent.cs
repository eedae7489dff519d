/*
 * Turns a machine context snapshot into a telemetry event whose dimensions use the older flat
 * attribute names. The constructor copies host, OS, runtime, processor and network details into
 * dimensions and tags the event for reporting retention. It then adds drive details only when the
 * snapshot has them. Drive sizes are passed as their raw values, while MachineContextEvent turns
 * them into strings and uses schema names.
 */
using System;

using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.Machine
{
    [Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
              "Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
    internal class LegacyMachineContextEvent : LegacyTelemetryItem, ITelemetryEvent
	{
		public LegacyMachineContextEvent(Guid correlationId, DateTime timestamp, MachineContext machineContext)
			: base(correlationId, timestamp)
		{
			this.AddDimension("MachineName", machineContext.MachineName);
			this.AddDimension("OSPlatform", machineContext.OSPlatform);
			this.AddDimension("OSVersion", machineContext.OSVersion);
			this.AddDimension("OSArchitecture", machineContext.OSArchitecture);
			this.AddDimension("FrameworkVersion", machineContext.FrameworkVersion);
			this.AddDimension("FrameworkDescription", machineContext.FrameworkDescription);
			this.AddDimension("ProcessorCount", machineContext.ProcessorCount);
			this.AddDimension("ProcessArchitecture", machineContext.ProcessArchitecture);
			this.AddDimension("NetworkInterfaces", machineContext.NetworkInterfaces);
			// A constant true flag; in this document only the legacy event sets it, so it is lost
			// when moving to MachineContextEvent.
			this.AddDimension("garmevex.data_retention.export_for_reporting", true);

			// A snapshot without drive information gets no drive dimensions, and the constructor
			// skips reading drive members that would otherwise fail on null.
			if (machineContext.DriveInformation != null)
			{
				this.AddDriveInformation(machineContext.DriveInformation);
			}
		}

        /// <summary>
        /// This event sets its own display name, while MachineContextEvent overrides only Name.
        /// </summary>
        public override string DisplayName => "Machine Context";

        public override string Name => "MachineContext";

        /// <summary>
        /// Adds seven drive dimensions, including the two free-space percentages that
        /// MachineContextEvent leaves out.
        /// </summary>
        private void AddDriveInformation(DriveInformation driveInformation)
		{
			this.AddDimension("DriveType", driveInformation.DriveType);
			this.AddDimension("DriveFormat", driveInformation.DriveFormat);
			this.AddDimension("DriveTotalSize", driveInformation.TotalSize);
			this.AddDimension("DriveTotalFreeSpace", driveInformation.TotalFreeSpace);
			this.AddDimension("DriveTotalFreeSpacePercent", driveInformation.TotalFreeSpacePercent);
			this.AddDimension("DriveAvailableFreeSpace", driveInformation.AvailableFreeSpace);
			this.AddDimension("DriveAvailableFreeSpacePercent", driveInformation.AvailableFreeSpacePercent);
		}
	}
}
