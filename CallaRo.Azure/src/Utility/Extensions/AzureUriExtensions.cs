/*
 * Classifies Azure storage URIs by the second label of their host name, and offers a shortcut from
 * a URI to a directory node.
 */
using System;
using System.Linq;
using Relativity.DataTransfer.Nodes;
using Serilog;

namespace CallaRo.Azure.Utility.Extensions
{
    internal static class AzureUriExtensions
    {
        internal static bool IsBlobAddress(this Uri address)
        {
            return IsAddress(address, Constants.BLOB_DOMAIN_HINT);
        }

        internal static bool IsAdlsAddress(this Uri address)
        {
            return IsAddress(address, Constants.ADLS_DOMAIN_HINT);
        }

        internal static IDirectory ToDirectoryNode(this Uri address, ILogger logger)
        {
            return AzureToNodeConverter.ToDirectoryNode(address, logger);
        }

        private static bool IsAddress(Uri address, string domain)
        {
            // The hint comparison ignores case.
            return string.Equals(GetStorageType(address), domain, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetStorageType(Uri address)
        {
            // For a host such as account.blob.core.windows.net the second label is blob; a
            // single-label host makes ElementAt throw.
            return address.Host.Split('.').ElementAt(1);
        }
    }
}
