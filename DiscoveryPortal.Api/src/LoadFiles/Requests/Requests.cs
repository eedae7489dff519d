/*
 * Immutable request records carrying field-mapping input: fields to pre-map, or mappings to save.
 */
using System.Collections.Generic;
using DiscoveryPortal.LoadFile;

namespace DiscoveryPortal.Api.LoadFiles.Requests
{
    public sealed record PreMapDatToReviewFieldsRequest(
    IReadOnlyCollection<string> DatFieldNames,
    IReadOnlyCollection<ReviewMappingField> ReviewFields);

    /// <summary>
    /// OverwriteExistingFile defaults to false when callers omit it.
    /// </summary>
    public sealed record SaveFieldMappingsRequest(
            IReadOnlyCollection<DatToReviewFieldMapping> FieldMappingList,
            string FieldMappingsFilePath,
            bool OverwriteExistingFile = false);
}
