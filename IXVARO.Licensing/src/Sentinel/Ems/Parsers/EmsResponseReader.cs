namespace IXVARO.Licensing.Sentinel.Ems.Parsers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;

    /// <summary>
    /// Implements <see cref="IEmsResponseReader"/> and provides methods for extracting information from an EMS response.
    /// </summary>
    internal class EmsResponseReader : IEmsResponseReader
    {
        private const string ActivationNodeName = "activation";

        private const string ActivationsNodeName = "activations";

        private const string DescriptionNodeName = "description";

        private const string EntitlementNodeName = "entitlement";

        private const string ErrorCodeNodeName = "errorCode";

        private const string ErrorResponseNodeName = "errorResponse";

        private const string KeyNodeName = "key";

        private const string LicenseKeyNodeName = "licenseKey";

        private const string PermissionTicketNodeName = "permissionTicket";

        private const string PermissionTicketsNodeName = "permissionTickets";

        private const string ProductKeyIdNodeName = "pkId";

        private const string ProductKeyNodeName = "productKey";

        private const string ProductKeysNodeName = "productKeys";

        private const string RevocationNodeName = "revocation";

        private const string StateNodeName = "state";

        /// <summary>
        /// Gets the product keys associated with an entitlement.
        /// </summary>
        /// <param name="document">The <see cref="XDocument"/> containing entitlement information.</param>
        /// <returns>A list of product key ids.</returns>
        public IEnumerable<string> GetEntitlementProductKeys(XDocument document)
        {
            // Throws when no entitlement node exists, so an empty result means entitlements were
            // present but none held an enabled product key.
            document.ThrowIfNoNodesWithName(EntitlementNodeName);
            // The query is lazy and runs on each enumeration. A productKey without a state or pkId
            // child throws a NullReferenceException at that point, not here. State is compared
            // case-insensitively, so "Enable" also matches.
            var productKeyIds = document.Descendants(EntitlementNodeName)
                .Descendants(ProductKeysNodeName)
                .SelectMany(node => node.XPathSelectElements(ProductKeyNodeName))
                .Where(node => node.XPathSelectElement(StateNodeName).Value.ToUpper() == "ENABLE")
                .Select(node => node.XPathSelectElement(ProductKeyIdNodeName).Value);

            return productKeyIds;
        }

        /// <summary>
        /// Gets the <see cref="ErrorResponse"/> representation of the specified document.
        /// </summary>
        /// <param name="document">The document that represents the Ems response.</param>
        /// <returns>An <see cref="ErrorResponse"/> </returns>
        public ErrorResponse GetErrorResponse(XDocument document)
        {
            try
            {
                // Any failure below, such as no errorResponse, a missing child or an empty
                // sequence, falls into the catch and yields a default ErrorResponse.
                var codeString =
                    document.Descendants(ErrorResponseNodeName)
                            .Select(node => node.XPathSelectElement(ErrorCodeNodeName).Value)
                            .First();
                // A code that is present but not an integer becomes -1, which keeps it distinct
                // from the 0 of the fallback.
                var code = int.TryParse(codeString, out var errCode) ? errCode : -1;
                var description =
                    document.Descendants(ErrorResponseNodeName)
                            .Select(node => node.XPathSelectElement(DescriptionNodeName).Value)
                            .First();
                return new ErrorResponse { Description = description, ErrorCode = code };
            }
            catch
            {
                return new ErrorResponse();
            }
        }

        /// <summary>
        /// Gets the activated license string from the specified <see cref="XDocument"/>.
        /// </summary>
        /// <param name="document">The document containing the activated license.</param>
        /// <returns>The activated license as a string.</returns>
        public string GetLicenseString(XDocument document)
        {
            document.ThrowIfNoNodesWithName(ActivationsNodeName);
            var licenseKeys = document.Descendants(ActivationsNodeName)
                .SelectMany(node => node.XPathSelectElements(ActivationNodeName))
                .Descendants("licenseKeys")
                .SelectMany(node => node.XPathSelectElements(LicenseKeyNodeName))
                .Select(node => node.XPathSelectElement(KeyNodeName).Value);

            // Several keys are separated by one blank line. No activations gives an empty string.
            return string.Join(Environment.NewLine + Environment.NewLine, licenseKeys);
        }

        /// <summary>
        /// Gets the permission ticket from the specified <see cref="XDocument"/>.
        /// </summary>
        /// <param name="document">The document containing the permission ticket.</param>
        /// <returns>The permission ticket as a byte array.</returns>
        public byte[] GetPermissionTicket(XDocument document)
        {
            document.ThrowIfNoNodesWithName(RevocationNodeName);
            // Only the first revocation's ticket is used. A revocation without permissionTickets
            // throws a NullReferenceException.
            return ConvertToByteArray(document.Descendants(RevocationNodeName)
                                   .Select(node => node.XPathSelectElement(PermissionTicketsNodeName))
                                   .Select(node => node.XPathSelectElement(PermissionTicketNodeName).Value).First());
        }

        private static byte[] ConvertToByteArray(string sInput)
        {
            // EMS gives us an array string, remove the [ ] then split by comma
            var stringArray = sInput.Trim(new[] { '[', ']' }).Split(',');

            var byteArray = new byte[stringArray.Length];

            for (int i = 0; i < stringArray.Length; i++)
            {
                byteArray[i] = (byte)short.Parse(stringArray[i].Trim());
            }

            return byteArray;
        }
    }
}
