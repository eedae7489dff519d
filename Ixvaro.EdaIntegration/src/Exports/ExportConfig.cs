/*
 * Converts an export's stored EDA settings into the contract-level IExportConfig and back again.
 * The internal constructor reads the settings through GetExportConfig and translates each EDA enum
 * into its contract counterpart, falling back to a default for unrecognised values. It copies the
 * plain values and resolves the included and excluded tag IDs against all tags in the case.
 * Callers may then change the settable properties and run Validate to reject inconsistent
 * settings. MapToEda then writes the values onto an EDA ExportConfig: it translates the enums
 * back, reduces tags to ID lists and rebuilds the field list.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.Exports;
using EdaIntegrationContract.Tagging;
using IXVARO.EdaData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixvaro.EdaIntegration.Exports
{
    public class ExportConfig : IExportConfig
    {
        /// <summary>
        /// Two-way table between the contract and EDA set-ordering values. MapToEda looks values up
        /// by key, so a contract value that is not a key raises KeyNotFoundException.
        /// ConvertFromEdaExportSetOrderBy searches by value, so an EDA value that is not in the
        /// table raises InvalidOperationException from First.
        /// </summary>
        readonly IDictionary<ExportSetOrderBy, IXVARO.Eda.Models.ExportConfig.ExportSetOrderBy> _exportSetOrderByMapping
            = new Dictionary<ExportSetOrderBy, IXVARO.Eda.Models.ExportConfig.ExportSetOrderBy>
            {
                {EdaIntegrationContract.Exports.ExportSetOrderBy.InventoryNumber, IXVARO.Eda.Models.ExportConfig.ExportSetOrderBy.InventoryNumber},
                {EdaIntegrationContract.Exports.ExportSetOrderBy.Custodian, IXVARO.Eda.Models.ExportConfig.ExportSetOrderBy.Custodian},
                {EdaIntegrationContract.Exports.ExportSetOrderBy.IxvaroBatesNumber, IXVARO.Eda.Models.ExportConfig.ExportSetOrderBy.IxvaroBatesNumber}
            };

        /// <summary>
        /// Empty defaults behind TagsToExclude and TagsToInclude, so reading them before assignment
        /// yields no tags rather than null; the constructor replaces both.
        /// </summary>
        private IEnumerable<ITag> _tagsToExclude = new List<Tagging.Tag>();
        private IEnumerable<ITag> _tagsToInclude = new List<Tagging.Tag>();

        internal ExportConfig(IXVARO.Eda.Models.IEdaCase edaCase, IXVARO.EdaData.Exports.Export export)
        {
            // Every value below is read from this one config object; edaCase is used only for the
            // tag lookup.
            var config = IXVARO.Eda.ExportExtensions.GetExportConfig(export);

            // Only Impact and Concordance produce a load file. None and any unrecognised target
            // map to LoadFileFormat.None, and with that format Validate does not require an export
            // directory unless native files are included.
            switch (config.ExportTargets)
            {
                case IXVARO.Eda.Models.ExportTargets.DAT_Impact:
                    GeneratedLoadFileFormat = LoadFileFormat.Impact;
                    break;
                case IXVARO.Eda.Models.ExportTargets.DAT_Concordance:
                    GeneratedLoadFileFormat = LoadFileFormat.Concordance;
                    break;
                case IXVARO.Eda.Models.ExportTargets.None:
                    GeneratedLoadFileFormat = LoadFileFormat.None;
                    break;
                default:
                    GeneratedLoadFileFormat = LoadFileFormat.None;
                    break;
            }

            // Unrecognised scopes fall back to Filtered, which matches MapToEda: it writes
            // Filtered for anything other than Tagged.
            switch (config.ExportScope)
            {
                case IXVARO.Eda.Models.ExportScopes.Filtered:
                    Scope = ExportScope.Filtered;
                    break;
                case IXVARO.Eda.Models.ExportScopes.Tagged:
                    Scope = ExportScope.Tagged;
                    break;
                default:
                    Scope = ExportScope.Filtered;
                    break;
            }

            // The main and auxiliary message formats use the same four-value translation with None
            // as the fallback, and MapToEda reverses both the same way.
            switch (config.MessageFormat)
            {
                case IXVARO.Eda.Models.MessageFormats.Html:
                    MessageFormat = ExportMessageFormat.Html;
                    break;
                case IXVARO.Eda.Models.MessageFormats.TextFromWebBrowser:
                    MessageFormat = ExportMessageFormat.TextFromWebBrowser;
                    break;
                case IXVARO.Eda.Models.MessageFormats.TextFromMessage:
                    MessageFormat = ExportMessageFormat.TextFromMessage;
                    break;
                case IXVARO.Eda.Models.MessageFormats.None:
                    MessageFormat = ExportMessageFormat.None;
                    break;
                default:
                    MessageFormat = ExportMessageFormat.None;
                    break;
            }

            switch (config.AuxiliaryMessageFormat)
            {
                case IXVARO.Eda.Models.MessageFormats.Html:
                    AuxiliaryMessageFormat = ExportMessageFormat.Html;
                    break;
                case IXVARO.Eda.Models.MessageFormats.TextFromWebBrowser:
                    AuxiliaryMessageFormat = ExportMessageFormat.TextFromWebBrowser;
                    break;
                case IXVARO.Eda.Models.MessageFormats.TextFromMessage:
                    AuxiliaryMessageFormat = ExportMessageFormat.TextFromMessage;
                    break;
                case IXVARO.Eda.Models.MessageFormats.None:
                    AuxiliaryMessageFormat = ExportMessageFormat.None;
                    break;
                default:
                    AuxiliaryMessageFormat = ExportMessageFormat.None;
                    break;
            }

            // Unrecognised sort orders fall back to SentDateTimeUsingReceivedInDisplayTZ, the same
            // default MapToEda uses in the other direction.
            switch (config.EmailSortOrder)
            {
                case IXVARO.Eda.Models.ExportConfig.EmailItemOrderBy.SentDateTimeUsingReceivedInDisplayTZ:
                    EmailSortOrder = EmailItemOrderBy.SentDateTimeUsingReceivedInDisplayTZ;
                    break;
                case IXVARO.Eda.Models.ExportConfig.EmailItemOrderBy.TimezoneOffsetSenderTime:
                    EmailSortOrder = EmailItemOrderBy.TimezoneOffsetSenderTime;
                    break;
                default:
                    EmailSortOrder = EmailItemOrderBy.SentDateTimeUsingReceivedInDisplayTZ;
                    break;
            }

            ExportDirectory = config.ExportDirectory;
            IncludeNativeFiles = config.IncludeNativeFiles;
            IncludeAttachments = config.IncludeAttachments;
            IncludeEmailsInThread = config.IncludeEmailsInThread;
            // ContainsEmailThreadingFields and ContainsNearDupeFields have no setter, so these
            // assignments are their only source, and MapToEda does not write them back.
            ContainsEmailThreadingFields = config.ContainsEmailThreadingFields;
            ContainsNearDupeFields = config.ContainsNearDupeFields;
            // The EDA IncludeTextFiles flag appears here as ExportTextToFile, and MapToEda writes
            // it back to IncludeTextFiles.
            ExportTextToFile = config.IncludeTextFiles;
            DatIncludeFieldNames = config.DatIncludeFieldNames;
            IncludeVolumeInFolderPath = config.IncludeVolumeInFolderPath;
            DocumentsPerFolder = config.DocumentsPerFolder;
            NumberingSeed = config.NumberingSeed;
            AlphaNumericNumbering = config.AlphaNumericNumbering;
            NumberAttachments = config.NumberAttachments;
            DatDateFormat = config.DatDateFormat;
            IxvaroCaseName = config.IxvaroCaseName;
            IxvaroCaseIni = config.IxvaroCaseIni;
            ExportExtractionFailures = config.ExportExtractionFailures;
            UseLegacyFolderStructure = config.UseLegacyFolderStructure;
            UseNestedFilenames = config.UseNestedFilenames;
            // A null EDA list becomes an empty list so later code can enumerate it. Each EDA value
            // is reverse-looked-up in the mapping table.
            ExportSetOrderBys = config.ExportSetOrderBys?.Select(ConvertFromEdaExportSetOrderBy).ToList() ??
                                new List<ExportSetOrderBy>();

            // Tags are matched by ID against every tag in the case, so an included or excluded ID
            // with no matching tag is left out. Both results are deferred LINQ queries: they
            // re-run, and build new Tag wrappers, each time they are enumerated.
            var allTags = edaCase.TaggingModel.GetAllTags();
            TagsToInclude = allTags.Where(x => config.IncludedTagIds.Contains(x.ID)).Select(x => new Tagging.Tag(x));
            TagsToExclude = allTags.Where(x => config.ExcludedTagIds.Contains(x.ID)).Select(x => new Tagging.Tag(x));

            // Also deferred: each enumeration of Fields creates new ExportField wrappers from
            // config.ExportFields.
            Fields = config.ExportFields.Select(x => new ExportField(x));
        }

        public bool AlphaNumericNumbering { get; set; }

        public string ExportDirectory { get; set; }

        public bool ExportExtractionFailures { get; set; }

        public IEnumerable<ExportSetOrderBy> ExportSetOrderBys { get; set; }

        public bool ExportTextToFile { get; set; }

        public bool DatIncludeFieldNames { get; set; }

        public bool IncludeVolumeInFolderPath { get; set; }

        public int DocumentsPerFolder { get; set; }

        public LoadFileFormat GeneratedLoadFileFormat { get; set; }

        public bool IncludeEmailsInThread { get; set; }

        public bool ContainsEmailThreadingFields { get; }

        public bool ContainsNearDupeFields { get; }

        public bool IncludeNativeFiles { get; set; }

        public bool IncludeAttachments { get; set; }

        public string IxvaroCaseIni { get; set; }

        public string IxvaroCaseName { get; set; }

        public ExportMessageFormat MessageFormat { get; set; }

        public ExportMessageFormat AuxiliaryMessageFormat { get; set; }

        public string DatDateFormat { get; set; }

        public bool NumberAttachments { get; set; }

        public string NumberingSeed { get; set; }

        public ExportScope Scope { get; set; }

        /// <summary>
        /// The setter accepts any sequence, including a deferred query, and both Validate and
        /// MapToEda enumerate it again.
        /// </summary>
        public IEnumerable<ITag> TagsToExclude
        {
            get { return _tagsToExclude; }
            set { _tagsToExclude = value; }
        }

        public IEnumerable<ITag> TagsToInclude
        {
            get { return _tagsToInclude; }
            set { _tagsToInclude = value; }
        }

        public bool UseLegacyFolderStructure { get; set; }

        public EmailItemOrderBy EmailSortOrder { get; set; }

        public bool UseNestedFilenames { get; set; }

        public IEnumerable<IExportField> Fields { get; set; }

        /// <summary>
        /// Writes this configuration onto an existing EDA config object and overwrites every
        /// property it sets; ContainsEmailThreadingFields and ContainsNearDupeFields are not
        /// touched. It does not call Validate, so callers who want those checks must run Validate
        /// first.
        /// </summary>
        internal void MapToEda(IXVARO.Eda.Models.ExportConfig edaConfig)
        {
            switch (GeneratedLoadFileFormat)
            {
                case LoadFileFormat.Impact:
                    edaConfig.ExportTargets = IXVARO.Eda.Models.ExportTargets.DAT_Impact;
                    break;
                case LoadFileFormat.Concordance:
                    edaConfig.ExportTargets = IXVARO.Eda.Models.ExportTargets.DAT_Concordance;
                    break;
                default:
                    edaConfig.ExportTargets = IXVARO.Eda.Models.ExportTargets.None;
                    break;
            }

            // Only Tagged is kept as it is; every other scope is written as Filtered.
            if (Scope == ExportScope.Tagged)
                edaConfig.ExportScope = IXVARO.Eda.Models.ExportScopes.Tagged;
            else
                edaConfig.ExportScope = IXVARO.Eda.Models.ExportScopes.Filtered;

            switch (MessageFormat)
            {
                case ExportMessageFormat.Html:
                    edaConfig.MessageFormat = IXVARO.Eda.Models.MessageFormats.Html;
                    break;
                case ExportMessageFormat.TextFromWebBrowser:
                    edaConfig.MessageFormat = IXVARO.Eda.Models.MessageFormats.TextFromWebBrowser;
                    break;
                case ExportMessageFormat.TextFromMessage:
                    edaConfig.MessageFormat = IXVARO.Eda.Models.MessageFormats.TextFromMessage;
                    break;
                default:
                    edaConfig.MessageFormat = IXVARO.Eda.Models.MessageFormats.None;
                    break;
            }

            switch (AuxiliaryMessageFormat)
            {
                case ExportMessageFormat.Html:
                    edaConfig.AuxiliaryMessageFormat = IXVARO.Eda.Models.MessageFormats.Html;
                    break;
                case ExportMessageFormat.TextFromWebBrowser:
                    edaConfig.AuxiliaryMessageFormat = IXVARO.Eda.Models.MessageFormats.TextFromWebBrowser;
                    break;
                case ExportMessageFormat.TextFromMessage:
                    edaConfig.AuxiliaryMessageFormat = IXVARO.Eda.Models.MessageFormats.TextFromMessage;
                    break;
                case ExportMessageFormat.None:
                    edaConfig.AuxiliaryMessageFormat = IXVARO.Eda.Models.MessageFormats.None;
                    break;
                default:
                    edaConfig.AuxiliaryMessageFormat = IXVARO.Eda.Models.MessageFormats.None;
                    break;
            }

            switch (EmailSortOrder)
            {
                case EmailItemOrderBy.SentDateTimeUsingReceivedInDisplayTZ:
                    edaConfig.EmailSortOrder = IXVARO.Eda.Models.ExportConfig.EmailItemOrderBy.SentDateTimeUsingReceivedInDisplayTZ;
                    break;
                case EmailItemOrderBy.TimezoneOffsetSenderTime:
                    edaConfig.EmailSortOrder = IXVARO.Eda.Models.ExportConfig.EmailItemOrderBy.TimezoneOffsetSenderTime;
                    break;
                default:
                    edaConfig.EmailSortOrder = IXVARO.Eda.Models.ExportConfig.EmailItemOrderBy.SentDateTimeUsingReceivedInDisplayTZ;
                    break;
            }

            edaConfig.ExportDirectory = ExportDirectory;
            edaConfig.IncludeNativeFiles = IncludeNativeFiles;
            edaConfig.IncludeAttachments = IncludeAttachments;
            edaConfig.IncludeEmailsInThread = IncludeEmailsInThread;
            edaConfig.IncludeTextFiles = ExportTextToFile;
            edaConfig.DatIncludeFieldNames = DatIncludeFieldNames;
            edaConfig.IncludeVolumeInFolderPath = IncludeVolumeInFolderPath;
            edaConfig.DocumentsPerFolder = DocumentsPerFolder;
            edaConfig.NumberingSeed = NumberingSeed;
            edaConfig.AlphaNumericNumbering = AlphaNumericNumbering;
            edaConfig.NumberAttachments = NumberAttachments;
            edaConfig.DatDateFormat = DatDateFormat;
            // Tags are reduced to their IDs and copied into new lists, so later changes to the
            // source sequences do not reach the EDA config.
            edaConfig.IncludedTagIds = TagsToInclude.Select(x => x.Id).ToList();
            edaConfig.ExcludedTagIds = TagsToExclude.Select(x => x.Id).ToList();
            edaConfig.IxvaroCaseName = IxvaroCaseName;
            edaConfig.IxvaroCaseIni = IxvaroCaseIni;
            edaConfig.ExportExtractionFailures = ExportExtractionFailures;
            // Each set-ordering value must be one of the three keys in the mapping table, or the
            // indexer throws KeyNotFoundException.
            edaConfig.ExportSetOrderBys = ExportSetOrderBys.Select(x => _exportSetOrderByMapping[x]).ToArray();
            edaConfig.UseNestedFilenames = UseNestedFilenames;
            edaConfig.UseLegacyFolderStructure = UseLegacyFolderStructure;

            // The fields are keyed by name, and ToDictionary throws ArgumentException if two
            // fields share a name.
            var fieldMap = Fields.ToDictionary(f => f.Name);
            // The field definitions come from ExportDocument.AllFields, not from the caller. Only
            // names present in both are kept, so a caller field whose name is not in AllFields is
            // dropped. Alias and Order are applied to the object returned by f.Clone() rather than
            // to f. Example: caller fields A with Order 2 and B with Order 1 produce [B, A].
            // OrderBy is stable, so fields with equal orders keep their AllFields sequence.
            var fields = IXVARO.Eda.Processes.Export.ExportDocument.AllFields.Where(f => fieldMap.ContainsKey(f.Name))
                            .Select(f =>
                            {
                                var fieldNew = fieldMap[f.Name];
                                var fieldExisting = f.Clone();
                                fieldExisting.Alias = fieldNew.Alias;
                                fieldExisting.Order = fieldNew.Order;
                                return fieldExisting;
                            }).OrderBy(f => f.Order).ToList();

            edaConfig.ExportFields = fields;
        }

        /// <summary>
        /// Throws at the first rule broken and checks in this order: export directory, seed
        /// presence, seed length, tagged scope, then tag overlap. The first three raise
        /// ArgumentException and the last two raise EdaApiException.
        /// </summary>
        internal void Validate()
        {
            // A directory is required when native files are included or a load file is generated,
            // and it must be non-blank and rooted: C:\Exports passes, Exports\Vol1 does not. With
            // natives off and the format None, any value, including null, is accepted.
            if ((IncludeNativeFiles || GeneratedLoadFileFormat != LoadFileFormat.None) && (string.IsNullOrWhiteSpace(ExportDirectory) || !Path.IsPathRooted(ExportDirectory)))
                throw new ArgumentException("A valid path is required for the export directory.");

            if (string.IsNullOrWhiteSpace(NumberingSeed))
                throw new ArgumentException($"The numbering seed value is invalid - [{NumberingSeed}].");

            // The blank check above guarantees NumberingSeed is non-null here. Length counts
            // UTF-16 characters, so a 50-character seed passes and a 51-character seed fails.
            if (NumberingSeed.Length > 50)
                throw new ArgumentException($"The numbering seed value must be 50 characters or less - [{NumberingSeed}].");

            // A tagged export with no tags to include is rejected; a filtered export may have
            // none.
            if (Scope == ExportScope.Tagged && !TagsToInclude.Any())
                throw new EdaApiException("A tagged export must have at least one tag to include.");

            // Join pairs tags with equal Id across the two lists, so a shared ID rejects the
            // configuration even when the Tag instances differ.
            if (TagsToExclude.Join(TagsToInclude, x => x.Id, y => y.Id, (x, y) => x).ToList().Count > 0)
                throw new EdaApiException("A tag cannot be both Included and Excluded from an export.");
        }

        /// <summary>
        /// Reverse lookup used by the constructor: it finds the contract key whose EDA value
        /// matches.
        /// </summary>
        private ExportSetOrderBy ConvertFromEdaExportSetOrderBy(IXVARO.Eda.Models.ExportConfig.ExportSetOrderBy edaExportSetOrderBy)
            => _exportSetOrderByMapping.First(x => x.Value == edaExportSetOrderBy).Key;
    }
}
