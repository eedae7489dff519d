/*
 * Combines a base URI with a SAS token into one URI. Only the scheme, authority and container
 * segment of the base are kept, and the token is appended to any query the base already has.
 */
namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
    using System;

    internal class UriWithSasToken
    {
        private const char _URI_QUERY_START = '?';

        private readonly Uri _baseUri;
        private readonly string _sasToken;

        public UriWithSasToken(Uri baseUri, string sasToken)
        {
            _baseUri = baseUri;
            _sasToken = sasToken;
        }

        public Uri ToUri()
        {
            return Adapt(_baseUri, _sasToken);
        }

        private static Uri Adapt(Uri baseUri, string sasToken)
        {
            // A null base gives null, and a blank token leaves the base untouched, including any
            // path below the container.
            if (baseUri == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(sasToken))
            {
                return baseUri;
            }

            var baseUrlWithContainer = ExtractUrlAndContainerNameIfExists(baseUri);
            var newQuery = ConcatQueryWithSasToken(baseUri, sasToken);

            var result = new UriBuilder(baseUrlWithContainer)
            {
                Query = newQuery
            }.Uri;

            return result;
        }

        private static string ExtractUrlAndContainerNameIfExists(Uri baseUri)
        {
            var resultString = baseUri.GetLeftPart(UriPartial.Authority);
            if (baseUri.Segments.Length > 1)
            {
                resultString += baseUri.Segments[0] + baseUri.Segments[1];
            }

            return resultString;
        }

        private static string ConcatQueryWithSasToken(Uri baseUri, string sasToken)
        {
            // A leading '?' is trimmed from both parts, so the joined query has none before or
            // between them.
            var queryInUri = baseUri.Query.TrimStart(_URI_QUERY_START);
            var queryCleaned = sasToken.TrimStart(_URI_QUERY_START);
            if (!string.IsNullOrWhiteSpace(queryInUri))
            {
                return $"{queryInUri}&{queryCleaned}";
            }
            return queryCleaned;
        }
    }
}
