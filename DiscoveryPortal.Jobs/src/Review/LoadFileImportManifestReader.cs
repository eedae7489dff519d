/*
 * Serializes the review upload configuration to JSON and writes it as export.manifest.json in a
 * temp folder named after the job definition id. It then offers that single file to the upload
 * pipeline as a one-group stream.
 */
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Jobs.Review.Configuration;
using VELMELIA.Communicator;
using System.Collections.Generic;

namespace DiscoveryPortal.Jobs.Review
{
    internal sealed class LoadFileImportManifestReader : IFileGroupReader
    {
        private readonly ReviewUploadConfiguration configuration;
        private readonly IJsonConvert jsonConvert;
        private readonly DirectoryPath outputDirectory;

        public LoadFileImportManifestReader(JobDefinitionId jobDefinitionId, ReviewUploadConfiguration configuration, IJsonConvert jsonConvert)
        {
            this.configuration = configuration;
            this.jsonConvert = jsonConvert;
            // Only the path is computed here; the folder is not created until enumeration starts.
            outputDirectory = DirectoryPath.TempPath().CombineDirectory(jobDefinitionId.ToString()!);
        }

        public IAsyncEnumerable<FileGroup> ReadAll()
        {
            // process is an async iterator, so nothing is written until the caller starts
            // enumerating, and each new enumeration rewrites the manifest file.
            return process();
            async IAsyncEnumerable<FileGroup> process()
            {
                outputDirectory.EnsureExists();
                var exportManifest = outputDirectory.ToFile("export.manifest.json");
                var reviewUploadConfiguration = jsonConvert.Serialize(configuration);
                exportManifest.WriteAllText(reviewUploadConfiguration);
                // The group always carries exactly one file, the manifest just written.
                yield return new FileGroup((FileGroupName)"export.manifest.json", null, new[]
                {
                    new NativeFile(exportManifest.FullPath)
                });
            }
        }
    }
}
