using System;
using System.Linq;
using System.Net;
using IXVARO.Licensing.Services.Config;

namespace IXVARO.Licensing.Common.MachineName
{
    internal class LocalMachineNameCheck : ILocalMachineNameCheck
    {
        /// <summary>
        /// True for the local host names and loopback addresses, this machine's name, host name or
        /// one of its addresses, compared without case.
        /// </summary>
        public bool IsLocal(string machineName)
        {
            if (string.IsNullOrWhiteSpace(machineName))
            {
                return false;
            }

            var name = machineName.Trim();
            if (name.Equals(DefaultNetworkLicenseServerConfiguration.Instance.ContactServer, StringComparison.OrdinalIgnoreCase)
                || name == "."
                || name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || name.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (IPAddress.TryParse(name, out var address))
            {
                return IPAddress.IsLoopback(address) || LocalAddresses().Any(a => a.Equals(address));
            }

            return false;
        }

        /// <summary>
        /// True for the standalone server name that means no network server is used.
        /// </summary>
        public bool IsNoNet(string machineName)
        {
            return string.Equals(machineName?.Trim(), DefaultStandaloneLicenseServerConfiguration.Instance.ContactServer,
                StringComparison.OrdinalIgnoreCase);
        }

        private static IPAddress[] LocalAddresses()
        {
            try
            {
                return Dns.GetHostAddresses(Dns.GetHostName());
            }
            catch (System.Net.Sockets.SocketException)
            {
                return new IPAddress[0];
            }
        }
    }
}
