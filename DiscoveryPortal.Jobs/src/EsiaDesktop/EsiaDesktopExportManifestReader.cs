/*
 * Serializes the job's configuration to JSON, writes it as export.manifest.json in a per-job
 * temporary directory, and hands that one file downstream as a single file group. Nothing is
 * written until the sequence is enumerated, because ReadAll is an async iterator.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Esia;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Jobs.Review;
using VELMELIA.Communicator;

#nullable enable

namespace DiscoveryPortal.Jobs.EsiaDesktop;

internal sealed class EsiaDesktopExportManifestReader : IFileGroupReader
{
    private readonly EsiaDesktopConfiguration configuration;
    private readonly EsiaCredentials credentials;
    private readonly IJsonConvert jsonConvert;
    private readonly DirectoryPath outputDirectory;

    public EsiaDesktopExportManifestReader(
        JobDefinitionId jobDefinitionId,
        EsiaCredentials credentials,
        EsiaDesktopConfiguration configuration,
        IJsonConvert jsonConvert)
    {
        this.credentials = credentials;
        this.configuration = configuration;
        this.jsonConvert = jsonConvert;
        // The directory is keyed on the job definition id, so separate job definitions write their
        // manifests to separate folders.
        this.outputDirectory = DirectoryPath.TempPath().CombineDirectory(jobDefinitionId.ToString());
    }

    public async IAsyncEnumerable<FileGroup> ReadAll()
    {
        this.outputDirectory.EnsureExists();
        var manifestPath = this.outputDirectory.ToFile("export.manifest.json");
        // The generic argument sets the serialized shape to EsiaDesktopConfiguration.
        var manifestJson = this.jsonConvert.Serialize<EsiaDesktopConfiguration>(this.configuration);

        manifestPath.WriteAllText(manifestJson);

        // The group is named after the file it holds, and the manifest is its only member.
        var fileGroup = new FileGroup(
            (FileGroupName)"export.manifest.json",
            null,
            new[] { new NativeFile(manifestPath.FullPath) });

        yield return fileGroup;
    }
}
