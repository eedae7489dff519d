/*
 * Rebuilds a Data Lake URL with reserved characters percent-encoded in every path segment after
 * the first. The authority is removed from the input string and the remaining path is split on the
 * separator. The first segment, the container, is copied verbatim, and each later segment is
 * encoded character by character through a fixed table.
 */
namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Interfaces.Cloud.DataLake;

    internal class DataLakeUrlEncoder : IUrlPathEncoder
    {
        /// <summary>
        /// '%' is in the table, so already-escaped input is escaped again: '%20' becomes '%2520'.
        /// </summary>
        private static readonly IDictionary<char, string> _RESERVED_CHARACTERS_MAPPING = new Dictionary<char, string>
        {
            {':', "%3a"},
            {'?', "%3f"},
            {'#', "%23"},
            {'[', "%5b"},
            {']', "%5d"},
            {'@', "%40"},
            {'$', "%24"},
            {'%', "%25"},
            {'&', "%26"},
            {'+', "%2b"},
            {',', "%2c"},
            {';', "%3b"},
            {'=', "%3d"}
        };

        public Uri UrlEncode(string absolutePath)
        {
            var uri = new Uri(absolutePath);
            var hostWithPort = uri.GetLeftPart(UriPartial.Authority);
            var pathSegments = absolutePath.Replace(hostWithPort, string.Empty)
                .TrimStart(AzurePathConstants.PathSeparator)
                .Split(AzurePathConstants.PathSeparator);
            var bucketName = pathSegments[0];

            var encodedUrl = new StringBuilder($"{hostWithPort}{AzurePathConstants.PathSeparator}{bucketName}");
            foreach (var segment in pathSegments.Skip(1).Select(EncodeReservedCharacters))
            {
                encodedUrl.Append($"{AzurePathConstants.PathSeparator}{segment}");
            }

            return new Uri(encodedUrl.ToString());
        }

        private static string EncodeReservedCharacters(string segment)
        {
            var builder = new StringBuilder();
            // Characters not in the table, such as spaces or non-ASCII letters, are copied
            // unchanged.
            foreach (var c in segment)
            {
                if (_RESERVED_CHARACTERS_MAPPING.ContainsKey(c))
                {
                    builder.Append(_RESERVED_CHARACTERS_MAPPING[c]);
                }
                else
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }
    }
}
