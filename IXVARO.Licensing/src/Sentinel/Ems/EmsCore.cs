/*
 * Sends licensing requests to a Sentinel EMS web service as XML over HTTP and turns the service's
 * HTTP status codes into licensing exceptions. Each public method blocks on a private async task.
 * That task builds a URL from the configured root plus a path clause, calls RunHttpGetTask or
 * RunHttpPostTask with a Basic authorization header derived from the license key, and switches on
 * the returned status. The root is read once in the constructor and is the only state the calls
 * share, while each request creates its own HttpClient. Successful responses come back as
 * XDocuments, and revocation proofs are uploaded concurrently, one request per proof.
 */
using IXVARO.Licensing.Sentinel.Ems.Activation;
using IXVARO.Licensing.Sentinel.Ems.Parsers.Revocation;
using IXVARO.Licensing.Sentinel.Rms.Deactivation;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.Ems
{
    /// <summary>
    /// Core class containing logic to communicate with HASP EMS.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class EmsCore : IEmsCore
    {
        /// <summary>
        /// Relative paths appended to SentinelEmsUrlRoot; the {0} placeholders are filled with
        /// string.Format using either an activation ID or the license key, inserted exactly as
        /// given.
        /// </summary>
        private const string BulkActivateClause = "activations/bulkActivate";
        private const string GeneratePermissionTicketsClause = "activations/aId={0}/generatePermissionTickets";
        private const string GetEntitlementClause = "entitlements/eid={0}";
        private const string SubmitRevocationProofsClause = "activations/aId={0}/submitRevokeProofs";

        /// <summary>
        /// Set only in the constructor; it is either empty or ends with '/', so the clauses above
        /// can be appended without adding a separator.
        /// </summary>
        private readonly string SentinelEmsUrlRoot;

        /// <summary>
        /// Core class containing logic to communicate with Sentinel HASP EMS.
        /// </summary>
        public EmsCore()
        {
            // AppSettings returns null for a missing key, which AddTrailingForwardSlash turns into
            // an empty root, leaving every request URL as the bare clause.
            SentinelEmsUrlRoot = AddTrailingForwardSlash(ConfigurationManager.AppSettings["sentinelRootPath"]);
        }

        /// <summary>
        /// Bulk activate the specified <paramref name="licenseKey"/> and <paramref name="machineId"/>
        /// for the specified <paramref name="productIds"/>.
        /// </summary>
        /// <param name="licenseKey">The license key to activate.</param>
        /// <param name="machineId">The machine identifier to use.</param>
        /// <param name="productIds">The IDs of the products to activate.</param>
        /// <returns>The result of the bulk activation.</returns>
        public XDocument BulkActivateProducts(string licenseKey, string machineId, IEnumerable<string> productIds)
        {
            try
            {
                // Task.Run runs the async work on the thread pool and .Result blocks the caller
                // until it completes, so the awaits inside the task continue on pool threads
                // rather than the caller's context; any fault arrives wrapped in
                // AggregateException.
                return Task.Run(() => BulkActivateProductsTask(licenseKey, machineId, productIds)).Result;
            }
            catch (AggregateException e)
            {
                // Unwraps the AggregateException so callers catch the specific exception thrown by
                // the task, such as InvalidProductKeyException or NoMoreActivationsException; the
                // '!' only silences the nullability warning.
                throw e.InnerException!;
            }
        }

        /// <summary>
        /// Generates a revocation permission ticket for the specified license key and activation ID.
        /// </summary>
        /// <param name="licenseKey">The license key to generate the ticket for.</param>
        /// <param name="activationId">The activation ID to generate the ticket for.</param>
        /// <returns>The generated revocation permission ticket.</returns>
        public XDocument GenerateRevocationPermissionTicket(string licenseKey, string activationId)
        {
            try
            {
                return Task.Run(() => GenerateRevocationPermissionTicketTask(licenseKey, activationId)).Result;
            }
            catch (AggregateException e)
            {
                throw e.InnerException!;
            }
        }

        /// <summary>
        /// Get the product IDs that are contained in the specified <paramref name="licenseKey"/>.
        /// </summary>
        /// <param name="licenseKey">The license key to enumerate the product IDs for.</param>
        /// <returns>The product IDs that are contained in the Product Key.</returns>
        public XDocument GetProductIds(string licenseKey)
        {
            try
            {
                return Task.Run(() => GetProductIdsTask(licenseKey)).Result;
            }
            catch (AggregateException e)
            {
                throw e.InnerException!;
            }
        }

        /// <summary>
        /// Uploads the revocation proof for the specified <paramref name="licenseKey"/>.
        /// </summary>
        /// <param name="licenseKey">The license key to upload the revocation proof for.</param>
        /// <param name="revocationProofs">The revocation proofs to be uploaded.</param>
        public void UploadRevocationProof(string licenseKey, IEnumerable<RevocationProof> revocationProofs)
        {
            try
            {
                // ToList starts one Task.Run per proof before WhenAll, so all uploads run
                // concurrently and Wait blocks until every one has finished; an empty sequence
                // sends no request and returns at once.
                Task.WhenAll(
                    revocationProofs.Select(
                        revocationProof =>
                            Task.Run(() => UploadRevocationProofTask(licenseKey, revocationProof))).ToList())
                    .Wait();
            }
            catch (AggregateException e)
            {
                // When several uploads fail, the AggregateException holds all of their exceptions,
                // but only the first one is rethrown to the caller.
                throw e.InnerException!;
            }
        }

        private static string AddTrailingForwardSlash(string? path)
        {
            // Null, empty or whitespace-only input gives an empty string rather than a lone "/".
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            // The '!' is sound because the check above excludes null; for example "ems" becomes
            // "ems/", while "ems/" is returned unchanged.
            return !path!.EndsWith("/") ? path + '/' : path;
        }

        private static string GenerateAuthorizationToken(string licenseKey)
        {
            // In the Basic scheme the credential is "user:password", so "eId" is sent as the user
            // name and the license key as the password.
            var authInfo = $"eId:{licenseKey}";
            // The credential is encoded as UTF-8 bytes, then Base64, and prefixed with the "Basic
            // " scheme name required for the Authorization header.
            return $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo))}";
        }

        private static async Task<EmsResponse> RunHttpGetTask(string licenseKey, string url)
        {
            // A new handler is created per call, and passing true means disposing the client would
            // also dispose that handler.
            var client = new HttpClient(new HttpClientHandler(), true);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Add("Accept", "application/xml");
            client.DefaultRequestHeaders.Add("Authorization", GenerateAuthorizationToken(licenseKey));

            try
            {
                // The status code comes from this GetAsync response, while the body comes from a
                // second GetStringAsync request to the same URL; GetStringAsync throws
                // HttpRequestException for a non-success status, and the catch below turns that
                // into InvalidProductKeyException.
                var getResponse = await client.GetAsync(url);
                var responseString = await client.GetStringAsync(url);
                var responseDocument = new XDocument();

                // An empty body leaves an XDocument with no root element; a non-empty body must be
                // well-formed XML, or LoadXml throws XmlException, which escapes this method
                // because the catch handles only HttpRequestException.
                if (!string.IsNullOrEmpty(responseString))
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(responseString);
                    responseDocument = doc.ToXDocument();
                }

                return new EmsResponse
                {
                    ResponseDocument = responseDocument,
                    StatusCode = getResponse.StatusCode
                };
            }
            catch (HttpRequestException e)
            {
                // Any transport-level failure is reported as an invalid product key, with the
                // original exception kept as the inner exception.
                throw new InvalidProductKeyException(licenseKey, e);
            }
        }

        private static async Task<EmsResponse> RunHttpPostTask(string licenseKey, string url, string content)
        {
            var client = new HttpClient(new HttpClientHandler(), true);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Add("Accept", "application/xml");
            client.DefaultRequestHeaders.Add("Authorization", GenerateAuthorizationToken(licenseKey));
            // The body is sent as UTF-8 with the application/xml media type, matching the Accept
            // header set above.
            var httpContent = new StringContent(content, Encoding.UTF8, "application/xml");
            httpContent.Headers.ContentLength = content.Length;

            try
            {
                // The using declaration disposes the response at the end of the try block, after
                // the body has been read and the status code copied.
                using var response = await client.PostAsync(url, httpContent);

                // The body is read whatever the status, so error responses are parsed into the
                // returned document as well.
                var responseString = await response.Content.ReadAsStringAsync();
                var responseDocument = new XDocument();

                if (!string.IsNullOrEmpty(responseString))
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(responseString);
                    responseDocument = doc.ToXDocument();
                }

                return new EmsResponse
                {
                    ResponseDocument = responseDocument,
                    StatusCode = response.StatusCode
                };
            }
            catch (HttpRequestException e)
            {
                throw new InvalidProductKeyException(licenseKey, e);
            }
        }

        /// <summary>
        /// Bulk activate the specified <paramref name="licenseKey"/>
        /// and <paramref name="machineId"/> for the spcified <paramref name="productIds"/>.
        /// </summary>
        /// <param name="licenseKey">The license key to activate.</param>
        /// <param name="machineId">The machine ID to activate.</param>
        /// <param name="productIds">The product IDs to activate.</param>
        /// <returns>The XDocument representing the response from the bulk activation.</returns>
        private async Task<XDocument> BulkActivateProductsTask(
            string licenseKey,
            string machineId,
            IEnumerable<string> productIds)
        {
            // BulkActivationRequest builds the XML request body from the product IDs and the
            // machine ID, and the result is serialized to a string for posting.
            var bulkActivationRequestXml =
                BulkActivationRequest.Create(productIds, machineId).ToString();

            var url = $"{SentinelEmsUrlRoot}{BulkActivateClause}";

            var response = await RunHttpPostTask(licenseKey, url, bulkActivationRequestXml);
            var responseDocument = response.ResponseDocument;
            // Only OK returns a document; every other status throws, with Unauthorized and
            // Forbidden both treated as an invalid product key.
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    return responseDocument;

                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    throw new InvalidProductKeyException(
                        licenseKey,
                        new LicensingCoreException(response.ErrorResponse!.Description));

                case HttpStatusCode.BadRequest:
                    // Bad requests are told apart by the numeric error code in the error response:
                    // the listed codes map to specific exceptions, and any other code falls to the
                    // default branch with the server's description.
                    switch (response.ErrorResponse!.ErrorCode)
                    {
                        case 821:
                            throw new LicensingCoreException($"Invalid product key for license key [{licenseKey}].");

                        case 648:
                            throw new InvalidMachineIdException();

                        case 831:
                        case 833:
                            throw new NoMoreActivationsException();

                        default:
                            throw new LicensingCoreException($"Could not activate license key [{licenseKey}]. " +
                                $"Error: {response.ErrorResponse!.Description}.");
                    }

                case HttpStatusCode.InternalServerError:
                    throw new LicensingCoreException($"Could not activate license key [{licenseKey}]. The server had an internal error.");

                case HttpStatusCode.ServiceUnavailable:
                    throw new LicensingCoreException($"Could not activate license key [{licenseKey}]. The service was unavailable.");

                // Any status not listed above, such as NotFound, ends here with the error
                // response's description in the message.
                default:
                    throw new LicensingCoreException($"Could not activate license key [{licenseKey}]. " +
                        $"Error: {response.ErrorResponse!.Description}.");
            }
        }

        /// <summary>
        /// Generates a revocation permission ticket for the specified license key and activation ID.
        /// </summary>
        /// <param name="licenseKey">The license key.</param>
        /// <param name="activationId">The activation ID.</param>
        /// <returns>The XDocument representing the response from the generation of the revocation permission ticket.</returns>
        private async Task<XDocument> GenerateRevocationPermissionTicketTask(string licenseKey, string activationId)
        {
            // With root "root/" and activation ID "A1", the URL is
            // "root/activations/aId=A1/generatePermissionTickets".
            var url = $"{SentinelEmsUrlRoot}{
                string.Format(GeneratePermissionTicketsClause, activationId)}";
            // The POST has an empty body, so the activation ID reaches the server only through the
            // URL.
            var response = await RunHttpPostTask(licenseKey, url, string.Empty);
            var responseDocument = response.ResponseDocument;
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    return responseDocument;

                case HttpStatusCode.BadRequest:
                    // Among bad requests, only error code 653 becomes AlreadyDeactivatedException,
                    // and any other code becomes GeneratePermissionTicketException; here, unlike
                    // in bulk activation, Forbidden means an invalid activation ID rather than an
                    // invalid key.
                    if (response.ErrorResponse!.ErrorCode == 653)
                    {
                        throw new AlreadyDeactivatedException($"The activation ID [{activationId}] for license key [{
                            licenseKey}] is already deactivated.");
                    }

                    throw new GeneratePermissionTicketException(activationId, licenseKey,
                        new LicensingCoreException(response.ErrorResponse!.Description));

                case HttpStatusCode.Forbidden:
                    throw new InvalidActivationIdException(activationId, licenseKey,
                        new LicensingCoreException(response.ErrorResponse!.Description));

                case HttpStatusCode.NotFound:
                    throw new LicensingCoreException($"Could not deactivate activation ID [{activationId}] for license key [{
                        licenseKey}]. The server was not found.");

                case HttpStatusCode.Unauthorized:
                    throw new InvalidProductKeyException(
                        licenseKey,
                        new LicensingCoreException(response.ErrorResponse!.Description));

                case HttpStatusCode.InternalServerError:
                    throw new LicensingCoreException($"Could not deactivate activation ID [{activationId}] for license key [{
                        licenseKey}]. The server had an internal error.");

                case HttpStatusCode.ServiceUnavailable:
                    throw new LicensingCoreException($"Could not deactivate activation ID [{activationId}] for license key [{
                        licenseKey}]. The service was unavailable.");

                default:
                    throw new LicensingCoreException($"Could not deactivate activation ID [{activationId}] for license key [{
                        licenseKey}]. Error: {response.ErrorResponse!.Description}.");
            }
        }

        /// <summary>
        /// Get the product IDs that are contained in the specified <paramref name="licenseKey"/>.
        /// </summary>
        /// <param name="licenseKey">The license key to enumerate the product IDs for.</param>
        /// <returns>The XDocument representing the response from the product ID enumeration.</returns>
        private async Task<XDocument> GetProductIdsTask(string licenseKey)
        {
            // The license key appears both in the URL path, as "entitlements/eid=" followed by the
            // key, and in the Authorization header built by RunHttpGetTask.
            var url = $"{SentinelEmsUrlRoot}{string.Format(GetEntitlementClause, licenseKey)}";
            var response = await RunHttpGetTask(licenseKey, url);
            var responseDocument = response.ResponseDocument;
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    return responseDocument;

                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    throw new InvalidProductKeyException(licenseKey,
                        new LicensingCoreException(response.ErrorResponse!.Description));

                case HttpStatusCode.NotFound:
                    throw new LicensingCoreException($"Could not activate license key [{licenseKey}]. The server was not found.");

                case HttpStatusCode.InternalServerError:
                    throw new LicensingCoreException($"Could not activate license key [{licenseKey}]. The server had an internal error.");

                case HttpStatusCode.ServiceUnavailable:
                    throw new LicensingCoreException($"Could not activate license key [{licenseKey}]. The service was unavailable.");

                default:
                    throw new LicensingCoreException($"Could not activate license key [{licenseKey}]. Error:  {response.ErrorResponse!.Description}.");
            }
        }

        /// <summary>
        /// Uploads the revocation proof for the specified <paramref name="licenseKey"/>.
        /// </summary>
        /// <param name="licenseKey">The license key to upload the revocation proof for.</param>
        /// <param name="revocationProof">The revocation proof to upload.</param>
        private async Task UploadRevocationProofTask(string licenseKey, RevocationProof revocationProof)
        {
            // FromBase64String throws FormatException for malformed input, which reaches the
            // caller through UploadRevocationProof. Each unsigned byte is then read as a signed
            // value: 0 to 127 stay as they are, and 128 to 255 drop by 256, so 200 becomes -56 and
            // 255 becomes -1.
            var bytes = Convert.FromBase64String(revocationProof.Proof).Select(b => (short)(b <= 127 ? b : b - 256));
            // The signed values are joined with commas and no spaces, so bytes 1, 255 and 128 give
            // "1,-1,-128".
            var proof = string.Join(",", bytes);
            // Each request wraps exactly one proof string in a RevocationProofRequest, which is
            // then serialized to the XML body.
            RevocationProofRequest proofRequest = new RevocationProofRequest();
            proofRequest.AddRevocationProof(proof);
            var proofRequestXml = proofRequest.ToString();
            var url = $"{SentinelEmsUrlRoot}{
                string.Format(SubmitRevocationProofsClause, revocationProof.ActivationId)}";
            // The URL uses each proof's own ActivationId, so proofs in one batch may target
            // different activations.
            var response = await RunHttpPostTask(licenseKey, url, proofRequestXml);
            // OK returns without reading the response document. Other statuses map much as in
            // GenerateRevocationPermissionTicketTask, except that every BadRequest becomes
            // UploadRevocationProofException without checking an error code.
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    return;

                case HttpStatusCode.BadRequest:
                    throw new UploadRevocationProofException(revocationProof.ActivationId, licenseKey,
                        new LicensingCoreException(response.ErrorResponse!.Description));

                case HttpStatusCode.Forbidden:
                    throw new InvalidActivationIdException(revocationProof.ActivationId, licenseKey,
                        new LicensingCoreException(response.ErrorResponse!.Description));

                case HttpStatusCode.Unauthorized:
                    throw new InvalidProductKeyException(licenseKey,
                        new LicensingCoreException(response.ErrorResponse!.Description));

                case HttpStatusCode.NotFound:
                    throw new LicensingCoreException($"Could not upload revocation proof for activation ID [{
                        revocationProof.ActivationId}] for license key [{licenseKey}]. The server was not found.");

                case HttpStatusCode.InternalServerError:
                    throw new LicensingCoreException($"Could not upload revocation proof for activation ID [{
                        revocationProof.ActivationId}] for license key [{licenseKey}]. The server had an internal error.");

                case HttpStatusCode.ServiceUnavailable:
                    throw new LicensingCoreException($"Could not upload revocation proof for activation ID [{
                        revocationProof.ActivationId}] for license key [{licenseKey}]. The service was unavailable.");

                default:
                    throw new LicensingCoreException($"Could not upload revocation proof for activation ID [{
                        revocationProof.ActivationId}] for license key [{licenseKey}]. Error: {response.ErrorResponse!.Description}.");
            }
        }
    }
}
