/*
 * Fetches the ESIA export manifest from the URL in the job configuration, adding the credential
 * headers to the request through a callback. It checks the JSON reply's Success flag and saves the
 * raw reply body into a temp folder for this job definition. It then yields that saved file as the
 * only FileGroup, named export.manifest.json.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Esia;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.EsiaToReview
{
    internal sealed class EsiaExportManifestReader : IDataReader<FileGroup>
    {
        private readonly EsiaToReviewConfiguration configuration;
        private readonly EsiaCredentials credentials;
        private readonly IJsonConvert jsonConvert;
        private readonly DirectoryPath outputDirectory;

        public EsiaExportManifestReader(JobDefinitionId jobDefinitionId, EsiaCredentials credentials, EsiaToReviewConfiguration configuration, IJsonConvert jsonConvert)
        {
            this.credentials = credentials;
            this.configuration = configuration;
            this.jsonConvert = jsonConvert;
            // The folder is named after the job definition id, so every run of the same definition
            // reuses the same folder and overwrites the same manifest file.
            this.outputDirectory = DirectoryPath.TempPath().CombineDirectory(jobDefinitionId.ToString());
        }
        public async IAsyncEnumerable<FileGroup> ReadAll()
        {
            outputDirectory.EnsureExists();
            FileGroup fileGroup = null;

            var esiaResponse = await HttpUtil.Get(GetEsiaUri(), EsiaAuthorize);
            var outputFile = outputDirectory.ToFile("export.manifest.json");

            var responseBody = HttpUtil.ReadResponseBodyAsText(esiaResponse);
            var deserializedData = jsonConvert.Deserialize<EsiaResponse>(responseBody);

            // A failed reply throws before the body is written, so the sequence yields no group
            // and the message from the reply ends up in the exception text.
            if (!deserializedData.Success)
                throw new InvalidOperationException($"Received an unsuccessful response from ESI Analyst. Message: \"{deserializedData.Message}\"");

            outputFile.WriteAllText(responseBody);

            fileGroup = new FileGroup("export.manifest.json", null, new[] { new NativeFile(outputFile.FullPath) });

            yield return fileGroup;
        }

        /// <summary>
        /// Passed to HttpUtil.Get as a callback; it creates the header collection if it is missing,
        /// adds the sid and esia-token values from the credentials, and returns the same request.
        /// </summary>
        private HttpWebRequest EsiaAuthorize(HttpWebRequest request)
        {
            if (request.Headers == null)
                request.Headers = new WebHeaderCollection();

            request.Headers.Add("sid", credentials.Sid);
            request.Headers.Add("esia-token", credentials.Token);
            return request;
        }

        /// <summary>
        /// Parsed on each call; a null URL throws ArgumentNullException and a relative or malformed
        /// URL throws UriFormatException.
        /// </summary>
        private Uri GetEsiaUri() => new Uri(configuration.EsiaExportManifestUrl);
    }

    class EsiaResponse
    {
        public string Context { get; init; }
        public string Message { get; init; }
        public bool Success { get; init; }
    }
}
