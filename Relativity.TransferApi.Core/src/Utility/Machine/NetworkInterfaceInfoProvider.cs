/*
 * Describes the machine's active physical network links as one text line. It lists all interfaces,
 * drops those that are not up, loopback or tunnel adapters, or whose name starts with a known
 * virtual-adapter prefix. It then joins each remaining one as its type and speed in Mbps, for
 * example "Ethernet 1000Mbps | Wireless80211 300Mbps".
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Relativity.TransferApi.Core.Interfaces.Utility.Machine;

namespace Relativity.TransferApi.Core.Utility.Machine
{
    internal class NetworkInterfaceInfoProvider : INetworkInterfaceInfoProvider
    {
        /// <summary>
        /// Speed is reported in bits per second, and integer division by this gives whole megabits.
        /// For example, 1,000,000,000 becomes 1000 and 54,500,000 becomes 54.
        /// </summary>
        private const int _MBPS_DIVISOR = 1000000;
        private const string _SEPARATOR = " | ";
        /// <summary>
        /// Matched as case-insensitive prefixes of the interface name, so "vEthernet (Default
        /// Switch)" is excluded.
        /// </summary>
        private readonly string[] _wellKnownFakeNetworkNames = { "vEthernet", "Hyper-v", "VirtualBox", "VMWare" };

        public string GetNetworkInterfaces()
        {
            NetworkInterface[] devices = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => !IsFakeOrNotRunning(x))
                .ToArray();

            // If no interface passes the filter, the result is an empty string.
            return Stringify(devices);
        }

        private bool IsFakeOrNotRunning(NetworkInterface device)
        {
            return device.OperationalStatus != OperationalStatus.Up ||
                   device.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                   device.NetworkInterfaceType == NetworkInterfaceType.Tunnel ||
                   _wellKnownFakeNetworkNames.Any(x => device.Name.StartsWith(x, StringComparison.OrdinalIgnoreCase));
        }

        private static string Stringify(NetworkInterface[] interfaces)
        {
            var stringBuilder = new StringBuilder();

            foreach (NetworkInterface i in interfaces)
            {
                // The separator goes only between entries. This works because every appended entry
                // is non-empty, so Length > 0 means at least one entry is already there.
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(_SEPARATOR);
                }

                stringBuilder.Append($"{i.NetworkInterfaceType} {i.Speed / _MBPS_DIVISOR}Mbps");
            }

            return stringBuilder.ToString();
        }
    }
}
