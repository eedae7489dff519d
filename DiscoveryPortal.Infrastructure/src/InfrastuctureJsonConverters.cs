/*
 * Adds JSON converters for the portal's identifier, path and value-record types to a
 * JsonSerializerOptions instance. The first group constructs generic IntConverter, GuidConverter
 * and StringConverter instances plus two path converters, and the second group takes its
 * converters from ValueRecordConverter factory methods. System.Text.Json rejects changes to
 * options that a serializer call has already used, so this must run before any serialization with
 * them.
 */
namespace DiscoveryPortal.Infrastructure
{
  using System.Text.Json;
  using DiscoveryPortal.Common;
  using DiscoveryPortal.Domain.Configuration;
  using DiscoveryPortal.Domain.Jobs;
  using DiscoveryPortal.Domain.Native;
  using DiscoveryPortal.Domain.Relativity;
  using DiscoveryPortal.Domain.Review;
  using DiscoveryPortal.Domain.TimeZones;
  using DiscoveryPortal.Ixvaro;
  using DiscoveryPortal.Ixvaro.Fields;
  using DiscoveryPortal.Templates;

  /// <summary>
  /// This class provides extensions to the Portals JsonSerializerOptions class.
  /// </summary>
  public static class InfrastuctureJsonConverters
  {
    /// <summary>
    /// Adds the infrastructure JSON converters to the serializer options.
    /// </summary>
    /// <param name="options">The JsonSerializerOptions object to add all the converters too.</param>
    public static void AddInfrastructureConverters(this JsonSerializerOptions options)
    {
      // Converters are kept in insertion order, and System.Text.Json uses the first one whose
      // CanConvert accepts a type, so an earlier entry for the same type wins.
      options.Converters.Add(new IntConverter<RelativityWorkspaceId>());
      options.Converters.Add(new IntConverter<RelativityFieldId>());
      options.Converters.Add(new GuidConverter<JobDefinitionId>());
      options.Converters.Add(new DirectoryPathConverter());
      options.Converters.Add(new FilePathConverter());
      options.Converters.Add(new GuidConverter<IxvaroCaseId>());
      options.Converters.Add(new StringConverter<IxvaroFieldId>());
      options.Converters.Add(new StringConverter<IxvaroExportId>());
      options.Converters.Add(new IntConverter<IxvaroDocumentId>());
      options.Converters.Add(ValueRecordConverter.GuidConverter<TemplateId>());

      // From here on, the converters come from ValueRecordConverter factory methods instead of
      // direct construction.
      options.Converters.Add(ValueRecordConverter.IntConverter<ProjectId>());
      options.Converters.Add(ValueRecordConverter.StringConverter<TimeZoneId>());
      options.Converters.Add(ValueRecordConverter.StringConverter<FileGroupName>());
      options.Converters.Add(ValueRecordConverter.StringConverter<NativeFile>());
      options.Converters.Add(ValueRecordConverter.StringConverter<NativeDirectory>());
    }
  }
}
