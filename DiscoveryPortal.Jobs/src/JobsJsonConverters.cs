using System.Text.Json;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Jobs;

public static class JobsJsonConverters
{
    /// <summary>
    /// Helper method to add all converters for this assembly to the given JsonSerializerOptions
    /// </summary>
    public static void AddJobConverters(this JsonSerializerOptions options)
    {
        // Registers the value-record identifier converters so these ids serialize as a Guid or a
        // string.
        options.Converters.Add(ValueRecordConverter.GuidConverter<DalveVan.Project.ReviewDocumentIdentifier>());
        options.Converters.Add(ValueRecordConverter.StringConverter<Jobs.Relativity.Destination.RelativityTargetDocumentIdentifier>());
    }
}
