using System;
using System.Linq;

namespace IXVARO.Licensing.Sentinel.Rms.LockCode
{
    internal class MachineIdConfiguration : IMachineIdConfiguration
    {
        /// <summary>
        /// The default lock types to use to generate a lock code.
        /// </summary>
        private const int DefaultLockSelector = (int)(RmsLockSelectors.DiskId |
                                                      RmsLockSelectors.CpuInfo);

        public int GetDefaultLockSelector() =>
            DefaultLockSelector;

        /// <summary>
        /// The lock selector selects the properties of your machine to use to create a lock code for a license.
        /// </summary>
        [Flags]
        private enum RmsLockSelectors
        {
            /// <summary>
            /// Use the CPU ID as the MachineID.
            /// </summary>
            ProcessorSerial = 1,

            /// <summary>
            /// Use the IP address of the machine.
            /// </summary>
            IpAddress = 2,

            /// <summary>
            /// Use the disk ID of the machine
            /// </summary>
            DiskId = 4,

            /// <summary>
            /// Use the hostname of the machine as the machine id.
            /// </summary>
            Hostname = 8,

            /// <summary>
            /// Use the MAC address of the machine.
            /// </summary>
            MacAddress = 16,

            /// <summary>
            /// Use the SafeNet HASP ID on the machine.
            /// </summary>
            HardwareKey = 128,

            /// <summary>
            /// Use the specific lock code or machine ID retriever by a program.
            /// </summary>
            Custom = 256,

            /// <summary>
            /// Use basic information that is less likely to change in all operating systems.
            /// </summary>
            CustomExtended = 1024,

            /// <summary>
            /// The physical disk ID used as the HOST ID
            /// </summary>
            DiskSerial = 2048,

            /// <summary>
            /// Using the information from the CPU to generate the machine id
            /// </summary>
            CpuInfo = 4096,

            /// <summary>
            /// Uses system identifier acquired from VMware by performing a VMware RPC process. The provided 
            /// VMware Tools Management Port is used to establish the connection.
            /// </summary>
            VmUuid = 8192
        }
    }
}
