/*
 * Writes the configured field mapping as JSON into a temp folder for the job, then yields it as
 * one file group named FIELDMAPPING that holds only that file.
 */
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Jobs.Review.Configuration;
using VELMELIA.Communicator;
using System.Collections.Generic;

namespace DiscoveryPortal.Jobs.Review
{
    internal sealed class DatToReviewFieldMappingReader : IFileGroupReader
    {
        private readonly SelfServiceLoadFileToReviewUploadConfiguration configuration;
        private readonly IJsonConvert jsonConvert;
        private readonly DirectoryPath outputDirectory;

        public DatToReviewFieldMappingReader(
            JobDefinitionId jobDefinitionId,
            SelfServiceLoadFileToReviewUploadConfiguration configuration,
            IJsonConvert jsonConvert)
        {
            this.configuration = configuration;
            this.jsonConvert = jsonConvert;
            // The folder sits under the temp path and is named after the job definition id, so
            // each job definition writes its FieldMapping.json to its own folder.
            this.outputDirectory = DirectoryPath.TempPath().CombineDirectory(jobDefinitionId.ToString());
        }

        public async IAsyncEnumerable<FileGroup> ReadAll()
        {
            // The folder is created first because the write below needs it to exist.
            this.outputDirectory.EnsureExists();

            var fieldMappingFile = this.outputDirectory.ToFile("FieldMapping.json");
            var fieldMappingJson = this.jsonConvert.Serialize(this.configuration.FieldMappingConfiguration);
            fieldMappingFile.WriteAllText(fieldMappingJson);

            // The group has no source path and holds only the generated file.
            yield return new FileGroup(
                (FileGroupName)"FIELDMAPPING",
                Path: null,
                new[] { new NativeFile(fieldMappingFile.FullPath) });
        }
    }
}
