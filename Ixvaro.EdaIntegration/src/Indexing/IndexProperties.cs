/*
 * Holds an editable copy of the case's index settings. CopyFrom loads the settings from the case
 * properties, the setters track whether a change needs the index rebuilt, and CopyTo writes the
 * copy back. Settings that change how text is indexed raise ReindexingRequired only when their
 * value really changes; IndexingEnabled and the two worker counts never raise it. Field inclusion
 * lives in an IndexedFields object whose flags are the inverse of the case's ExcludedIndexFields
 * bit mask. IndexManager reads ReindexingRequired after CopyTo and then clears it, so the flag
 * covers only the changes made since the object was loaded or last saved.
 */
using IXVARO.Eda.Search;
using IXVARO.EdaData.Indexing;
using Ixvaro.EdaIntegration.Case;
using EdaIntegrationContract;
using EdaIntegrationContract.Indexing;

namespace Ixvaro.EdaIntegration.Indexing
{
    public class IndexProperties : CasePropertiesGroup, IIndexProperties
    {
        #region ctor

        /// <summary>
        /// CopyFrom assigns through the public setters, so it throws EdaApiException if the case
        /// holds a worker count outside the accepted sets.
        /// </summary>
        internal IndexProperties(IXVARO.Eda.CaseProperties caseProperties)
        {
            CopyFrom(caseProperties);
            // Each setter that saw a loaded value differ from its default backing field has just
            // raised ReindexingRequired. Clearing the flag here makes a freshly loaded object
            // report no pending rebuild.
            ReindexingRequired = false;
        }
        #endregion ctor

        #region IIndexProperties
        /// <summary>
        /// Assigning the value the property already holds returns early, so only a real change
        /// raises ReindexingRequired. AutoRecognizeDates, CaseSensitive, HyphenTreatment,
        /// UseLocalTempFolder and WorkBreakCJK follow the same pattern.
        /// </summary>
        public bool AccentSensitive
        {
            get { return _accentSensitive; }
            set
            {
                if (value == _accentSensitive) return;
                _accentSensitive = value;
                ReindexingRequired = true;
            }
        }

        public bool AutoRecognizeDates
        {
            get { return _autoRecognizeDates; }
            set
            {
                if (value == _autoRecognizeDates) return;
                _autoRecognizeDates = value;
                ReindexingRequired = true;
            }
        }

        public bool CaseSensitive
        {
            get { return _caseSensitive; }
            set
            {
                if (value == _caseSensitive) return;
                _caseSensitive = value;
                ReindexingRequired = true;
            }
        }

        /// <summary>
        /// Stored in the API's own enum. CopyFrom and CopyTo translate it to and from the case's
        /// HyphenSettingsEnum, one value to one value.
        /// </summary>
        public HyphenTreatmentType HyphenTreatment
        {
            get { return _hyphenTreatment; }
            set
            {
                if (value == _hyphenTreatment) return;
                _hyphenTreatment = value;
                ReindexingRequired = true;
            }
        }

        /// <summary>
        /// Unlike the other settings, every assignment raises ReindexingRequired, even reassigning
        /// the same object. It also marks the set as replaced, so CopyTo rebuilds the exclusion
        /// mask even when the new object's own change flag is false.
        /// </summary>
        public IndexedFields IndexedFields
        {
            get { return _indexedFields; }
            set
            {
                _indexedFields = value;
                _indexedFieldsReplaced = true;
                ReindexingRequired = true;
            }
        }

        /// <summary>
        /// A plain auto-property. Changing it never raises ReindexingRequired, and CopyTo writes it
        /// to the case every time.
        /// </summary>
        public bool IndexingEnabled { get; set; }

        /// <summary>
        /// Accepts 0 through 8 and the multiples of 4 from 12 to 32. For example, 10 or 36 throws
        /// EdaApiException and leaves the stored value as it was. A change here never raises
        /// ReindexingRequired.
        /// </summary>
        public int MaxIndexingWorkers
        {
            get { return _maxIndexingWorkers; }
            set
            {
                switch (value)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 12:
                    case 16:
                    case 20:
                    case 24:
                    case 28:
                    case 32:
                        break;
                    default:
                        throw new EdaApiException("MaxIndexingWorkers value must be a valid value. Valid vales are 0-8, 12, 16, 20, 24, 28, 32");
                }
                // Reached only after the switch has accepted the value. No equality check is made,
                // so assigning the current value is allowed.
                _maxIndexingWorkers = value;
            }
        }

        /// <summary>
        /// Uses the same check as MaxIndexingWorkers with a lower top: 0 through 8, 12 and 16. So
        /// 20 is accepted for indexing workers but throws here.
        /// </summary>
        public int MaxSearchWorkers
        {
            get { return _maxSearchWorkers; }
            set
            {
                switch (value)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 12:
                    case 16:
                        break;
                    default:
                        throw new EdaApiException("MaxSearchWorkers value must be a valid value. Valid vales are 0-8, 12, 16");
                }
                _maxSearchWorkers = value;
            }
        }

        /// <summary>
        /// Only this assembly can set or clear it. The setters above set it, and
        /// IndexManager.UpdateProperties clears it after the settings have been written to the
        /// case.
        /// </summary>
        public bool ReindexingRequired { get; internal set; }

        public bool UseLocalTempFolder
        {
            get { return _useLocalTempFolder; }
            set
            {
                if (value == _useLocalTempFolder) return;
                _useLocalTempFolder = value;
                ReindexingRequired = true;
            }
        }

        /// <summary>
        /// Maps to the case's AutoBreakCJK property in both directions.
        /// </summary>
        public bool WorkBreakCJK
        {
            get { return _workBreakCJK; }
            set
            {
                if (value == _workBreakCJK) return;
                _workBreakCJK = value;
                ReindexingRequired = true;
            }
        }
        #endregion IIndexProperties

        #region internal methods
        
        /// <summary>
        /// Loads every setting from the case through the public setters. This means the
        /// worker-count checks run here and may throw, and every setting that differs from its
        /// current value raises ReindexingRequired. The constructor clears that flag afterwards.
        /// </summary>
        internal void CopyFrom(IXVARO.Eda.CaseProperties caseProperties)
        {
            IndexingEnabled = caseProperties.IndexingEnabled;
            UseLocalTempFolder = caseProperties.UseLocalTempFolder;
            // The case's index-worker and search-worker counts are assigned to the validated
            // properties. A case value such as 10 therefore stops the load with an exception.
            MaxIndexingWorkers = caseProperties.NumberOfIndexWorkers;
            MaxSearchWorkers = caseProperties.NumberOfSearchWorkers;
            AccentSensitive = caseProperties.CreateAccentSensitive;
            AutoRecognizeDates = caseProperties.AutoRecognizeDates;
            CaseSensitive = caseProperties.CreateCaseSensitive;
            WorkBreakCJK = caseProperties.AutoBreakCJK;
            // A Hyphens value not named in these cases leaves HyphenTreatment unchanged.
            switch (caseProperties.Hyphens)
            {
                case HyphenSettingsEnum.dtsoHyphenAsHyphen:
                    HyphenTreatment = HyphenTreatmentType.HyphensAsSearchable;
                    break;
                case HyphenSettingsEnum.dtsoHyphenAll:
                    HyphenTreatment = HyphenTreatmentType.AllThree;
                    break;
                case HyphenSettingsEnum.dtsoHyphenAsSpace:
                    HyphenTreatment = HyphenTreatmentType.HypensAsSpaces;
                    break;
                case HyphenSettingsEnum.dtsoHyphenAsIgnore:
                    HyphenTreatment = HyphenTreatmentType.HyphensIgnored;
                    break;
            }
            // Each flag is true when its bit is absent from ExcludedIndexFields, so an empty mask
            // yields every field indexed. Every assignment in the initializer sets
            // IndexedFieldsChanged, so clearing it has to stay the last entry. Assigning the
            // finished object then raises ReindexingRequired and _indexedFieldsReplaced.
            IndexedFields = new IndexedFields
            {
                Custodian = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.Custodian),
                Source = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.Source),
                FileType = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.FileType),
                From = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.From),
                FromDomain = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.FromDomain),
                MessageClass = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.MessageClass),
                ImportSession = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.ImportSession),
                Directory = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.Directory),
                Filename = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.Filename),
                Size = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.Size),
                FsCreated = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.FsCreated),
                FsLastMod = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.FsLastMod),
                DateLowerBound = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DateLowerBound),
                DateUpperBound = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DateUpperBound),
                DocTitle = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocTitle),
                DocSubject = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocSubject),
                DocOrganization = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocOrganization),
                DocApplicationName = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocApplicationName),
                DocCreated = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocCreated),
                DocAuthor = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocAuthor),
                DocLastAuthor = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocLastAuthor),
                DocKeywords = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocKeywords),
                DocComments = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocComments),
                DocCategory = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocCategory),
                DocLastMod = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocLastMod),
                DocLastPrint = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.DocLastPrint),
                Subject = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.Subject),
                Sent = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.Sent),
                To = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.To),
                CC = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.CC),
                BCC = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.BCC),
                Languages = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.Languages),
                MessageHeaders = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.MessageHeaders),
                InventoryId = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.InventoryId),
                IsCompound = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.IsCompound),
                IsCompoundChild = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.IsCompoundChild),
                ContainerPath = !caseProperties.ExcludedIndexFields.HasFlag(IndexItemFields.ContainerPath),
                IndexedFieldsChanged = false
            };
            // The object was just built from the case, so it counts as in sync. Without this
            // reset, the first CopyTo would always rewrite the exclusion mask.
            _indexedFieldsReplaced = false;
        }

        /// <summary>
        /// Writes the copy back into the given case properties. The enabled flag and both worker
        /// counts are assigned every time. The settings that affect indexing are assigned only when
        /// they differ from the case value, so an unchanged setting leaves its case property
        /// untouched.
        /// </summary>
        internal override void CopyTo(IXVARO.Eda.CaseProperties caseProperties)
        {
            caseProperties.IndexingEnabled = IndexingEnabled;
            caseProperties.NumberOfIndexWorkers = MaxIndexingWorkers;
            caseProperties.NumberOfSearchWorkers = MaxSearchWorkers;
            if (caseProperties.UseLocalTempFolder != UseLocalTempFolder) caseProperties.UseLocalTempFolder = UseLocalTempFolder;
            if (caseProperties.CreateAccentSensitive != AccentSensitive) caseProperties.CreateAccentSensitive = AccentSensitive;
            if (caseProperties.AutoRecognizeDates != AutoRecognizeDates) caseProperties.AutoRecognizeDates = AutoRecognizeDates;
            if (caseProperties.CreateCaseSensitive != CaseSensitive) caseProperties.CreateCaseSensitive = CaseSensitive;
            if (caseProperties.AutoBreakCJK != WorkBreakCJK) caseProperties.AutoBreakCJK = WorkBreakCJK;
            // This is the reverse of the mapping in CopyFrom. A HyphenTreatment outside these four
            // cases leaves Hyphens as it is.
            switch (HyphenTreatment)
            {
                case HyphenTreatmentType.HyphensAsSearchable:
                    if (caseProperties.Hyphens != HyphenSettingsEnum.dtsoHyphenAsHyphen) caseProperties.Hyphens = HyphenSettingsEnum.dtsoHyphenAsHyphen;
                    break;
                case HyphenTreatmentType.HyphensIgnored:
                    if (caseProperties.Hyphens != HyphenSettingsEnum.dtsoHyphenAsIgnore) caseProperties.Hyphens = HyphenSettingsEnum.dtsoHyphenAsIgnore;
                    break;
                case HyphenTreatmentType.AllThree:
                    if (caseProperties.Hyphens != HyphenSettingsEnum.dtsoHyphenAll) caseProperties.Hyphens = HyphenSettingsEnum.dtsoHyphenAll;
                    break;
                case HyphenTreatmentType.HypensAsSpaces:
                    if (caseProperties.Hyphens != HyphenSettingsEnum.dtsoHyphenAsSpace) caseProperties.Hyphens = HyphenSettingsEnum.dtsoHyphenAsSpace;
                    break;
            }
            // The mask is rebuilt only if the object was replaced or one of its flags was set
            // since it was loaded; otherwise the case's mask stays as it is. Neither flag is
            // cleared here, so once either one is set, every later call rewrites the mask as well.
            if (_indexedFieldsReplaced || IndexedFields.IndexedFieldsChanged)
            {
                // Starts from no exclusions and adds one bit for each flag that is false. For
                // example, with only To and CC false the result is To | CC, and every other field
                // drops out of the case's excluded set.
                IndexItemFields excludedIndexFields = 0;
                if (!IndexedFields.Custodian) excludedIndexFields |= IndexItemFields.Custodian;
                if (!IndexedFields.Source) excludedIndexFields |= IndexItemFields.Source;
                if (!IndexedFields.FileType) excludedIndexFields |= IndexItemFields.FileType;
                if (!IndexedFields.From) excludedIndexFields |= IndexItemFields.From;
                if (!IndexedFields.FromDomain) excludedIndexFields |= IndexItemFields.FromDomain;
                if (!IndexedFields.MessageClass) excludedIndexFields |= IndexItemFields.MessageClass;
                if (!IndexedFields.ImportSession) excludedIndexFields |= IndexItemFields.ImportSession;
                if (!IndexedFields.Directory) excludedIndexFields |= IndexItemFields.Directory;
                if (!IndexedFields.Filename) excludedIndexFields |= IndexItemFields.Filename;
                if (!IndexedFields.Size) excludedIndexFields |= IndexItemFields.Size;
                if (!IndexedFields.FsCreated) excludedIndexFields |= IndexItemFields.FsCreated;
                if (!IndexedFields.FsLastMod) excludedIndexFields |= IndexItemFields.FsLastMod;
                if (!IndexedFields.DateLowerBound) excludedIndexFields |= IndexItemFields.DateLowerBound;
                if (!IndexedFields.DateUpperBound) excludedIndexFields |= IndexItemFields.DateUpperBound;
                if (!IndexedFields.DocTitle) excludedIndexFields |= IndexItemFields.DocTitle;
                if (!IndexedFields.DocSubject) excludedIndexFields |= IndexItemFields.DocSubject;
                if (!IndexedFields.DocOrganization) excludedIndexFields |= IndexItemFields.DocOrganization;
                if (!IndexedFields.DocApplicationName) excludedIndexFields |= IndexItemFields.DocApplicationName;
                if (!IndexedFields.DocCreated) excludedIndexFields |= IndexItemFields.DocCreated;
                if (!IndexedFields.DocAuthor) excludedIndexFields |= IndexItemFields.DocAuthor;
                if (!IndexedFields.DocLastAuthor) excludedIndexFields |= IndexItemFields.DocLastAuthor;
                if (!IndexedFields.DocKeywords) excludedIndexFields |= IndexItemFields.DocKeywords;
                if (!IndexedFields.DocComments) excludedIndexFields |= IndexItemFields.DocComments;
                if (!IndexedFields.DocCategory) excludedIndexFields |= IndexItemFields.DocCategory;
                if (!IndexedFields.DocLastMod) excludedIndexFields |= IndexItemFields.DocLastMod;
                if (!IndexedFields.DocLastPrint) excludedIndexFields |= IndexItemFields.DocLastPrint;
                if (!IndexedFields.Subject) excludedIndexFields |= IndexItemFields.Subject;
                if (!IndexedFields.Sent) excludedIndexFields |= IndexItemFields.Sent;
                if (!IndexedFields.To) excludedIndexFields |= IndexItemFields.To;
                if (!IndexedFields.CC) excludedIndexFields |= IndexItemFields.CC;
                if (!IndexedFields.BCC) excludedIndexFields |= IndexItemFields.BCC;
                if (!IndexedFields.Languages) excludedIndexFields |= IndexItemFields.Languages;
                if (!IndexedFields.MessageHeaders) excludedIndexFields |= IndexItemFields.MessageHeaders;
                if (!IndexedFields.InventoryId) excludedIndexFields |= IndexItemFields.InventoryId;
                if (!IndexedFields.IsCompound) excludedIndexFields |= IndexItemFields.IsCompound;
                if (!IndexedFields.IsCompoundChild) excludedIndexFields |= IndexItemFields.IsCompoundChild;
                if (!IndexedFields.ContainerPath) excludedIndexFields |= IndexItemFields.ContainerPath;
                // Replaces the whole mask. Any IndexItemFields bit not covered by the flags above
                // therefore ends up cleared.
                caseProperties.ExcludedIndexFields = excludedIndexFields;
            }
        }
        #endregion internal methods

        private bool _accentSensitive;
        private bool _autoRecognizeDates;
        private bool _caseSensitive;
        private HyphenTreatmentType _hyphenTreatment;
        /// <summary>
        /// Stays null until CopyFrom assigns it. The constructor always runs CopyFrom, so it is set
        /// once construction succeeds.
        /// </summary>
        private IndexedFields _indexedFields;
        /// <summary>
        /// Set by the IndexedFields setter and cleared only at the end of CopyFrom. CopyTo reads it
        /// to decide whether to rewrite ExcludedIndexFields.
        /// </summary>
        private bool _indexedFieldsReplaced;
        /// <summary>
        /// The worker-count fields start at 0, a value that both accepted sets include.
        /// </summary>
        private int _maxIndexingWorkers;
        private int _maxSearchWorkers;
        private bool _useLocalTempFolder;
        private bool _workBreakCJK;
    }
}
