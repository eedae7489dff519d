/*
 * Holds one case's configuration as change-notifying properties, each backed by a private field
 * with a default, and, when built with a case, keeps them in step with a case properties
 * repository. The persisted set is found by reflection: SettingProperties lists the public
 * instance properties declared here that carry no Browsable attribute. Loading, saving, cloning,
 * copying, listing and XML output all walk or search that list by name. A connected instance loads
 * stored values first, then subscribes to its own PropertyChanged so that later setter changes are
 * saved. DtConfig paths are resolved last by writing fields directly, so that choice is not saved.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using IXVARO.Dps;
using IXVARO.Eda.Config;
using IXVARO.Eda.Models;
using IXVARO.Eda.Search;
using IXVARO.Eda.Util;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Util;
using IXVARO.EdaData;
using IXVARO.EdaData.Indexing;
using IXVARO.EdaRepository.CaseRepos.Operations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.IO;

namespace IXVARO.Eda
{
    /// <summary>
    /// Setters follow one pattern: compare the new value with the backing field, return if equal,
    /// otherwise assign and raise PropertyChanged under the caller's member name. On a connected
    /// instance that event saves the property, so assigning an unchanged value costs nothing and a
    /// real change is persisted at once. The list-typed setters and the OcrMaxAllowableTextSize and
    /// OcrLimitOcrWithTextAndImages setters skip the comparison and raise on every assignment.
    /// </summary>
    public class CaseProperties
    {
        /// <summary>
        /// Guards the lazy build of s_settingProperties so that concurrent first callers all end up
        /// with one list. It is static because the list describes the type, not an instance.
        /// </summary>
        private static readonly object _settingPropertiesLock = new object();
        /// <summary>
        /// DeclaredOnly limits the reflected settings to properties declared on CaseProperties
        /// itself. Properties added in a derived class are therefore never loaded, saved, cloned,
        /// copied or written to XML by this class.
        /// </summary>
        const BindingFlags BaseBindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        private const int DefaultIndexerBatchSize = 2000;
        private const int DefaultAutoCommitIntervalMB = 0;
        /// <summary>
        /// 2048 * 100000 is 204,800,000, the same value _maxContentSize starts with. Being a public
        /// const, the number is compiled into any code that uses it.
        /// </summary>
        public const int DefaultMaxContentSize = 2048 * 100000;

        /// <summary>
        /// Null until the first read of SettingProperties. Once built it is never replaced, so
        /// every instance shares it for the life of the process.
        /// </summary>
        private static List<PropertyInfo> s_settingProperties = null;
        private static List<PropertyInfo> SettingProperties
        {
            get
            {
                // Both the null check and the build run under the lock, so two threads arriving
                // first cannot each build and publish a different list. The return sits outside
                // the lock, which works because the field, once set, is never reassigned.
                lock (_settingPropertiesLock)
                {
                    if (s_settingProperties == null)
                    {
                        // Any BrowsableAttribute excludes a property, whatever its value:
                        // [Browsable(false)] and [Browsable(true)] both drop it, because only the
                        // attribute count is tested. The get-only derived flags such as
                        // NearDupeEnabled and the Is* properties depend on this to stay out. Clone
                        // and Put call PropertyInfo.SetValue on every listed property, and that
                        // call throws for a property without a setter.
                        s_settingProperties = typeof(CaseProperties).GetProperties(BaseBindingFlags).Where(p => p.GetCustomAttributes(typeof(BrowsableAttribute), false).Length == 0).ToList();
                    }
                }

                // Callers receive the shared list itself, so it must be treated as read-only.
                // Changing it would alter persistence for every instance.
                return s_settingProperties;
            }
        }


        /// <summary>
        /// Its Browsable attribute keeps it out of the settings list, so connection state is never
        /// stored, cloned or copied by Put.
        /// </summary>
        [Browsable(false)]
        public bool Connected { get; protected internal set; }
        /// <summary>
        /// The case this instance belongs to. It is null for disconnected instances, which is what
        /// makes Connected false.
        /// </summary>
        private readonly IEdaCase EdaCase = null;
        /// <summary>
        /// Source and target of the stored name/value rows. ReadProperties and Refresh read from it
        /// and SaveProperty writes to it, so any connected instance needs a non-null repository.
        /// </summary>
        private readonly ICasePropertiesRepository PropertiesRepo = null;

        #region Constructors

        /// <summary>
        /// Builds a disconnected instance that holds only field defaults plus the DtConfig
        /// resolution; nothing is read or saved. Clone uses it to create its copies.
        /// </summary>
        public CaseProperties() : this(null, null) { }

        /// <summary>
        /// Connection depends only on edaCase being non-null. A case must come with a repository,
        /// because ReadProperties calls the repository straight away.
        /// </summary>
        public CaseProperties(IEdaCase edaCase, ICasePropertiesRepository edaCasePropertiesRepository)
        {
            this.EdaCase = edaCase;
            this.Connected = edaCase != null;
            this.PropertiesRepo = edaCasePropertiesRepository;

            if (this.Connected)
            {
                // Stored values are loaded before the PropertyChanged handler is attached, so each
                // setter called during loading raises an event nobody hears and nothing is written
                // back. Reversing these two lines would save every loaded value that differs from
                // its default straight back to the repository.
                this.ReadProperties();
                this.PropertyChanged += CaseProperties_PropertyChanged;
            }

            // Runs for both kinds of instance and after loading, because it reads the loaded
            // DtConfigDir and UseCase* flags when choosing paths.
            this.InitializeDtConfigDefaults();
        }

        /// <summary>
        /// Chooses a DtConfig directory and the noise word and alphabet file paths, writing the
        /// backing fields directly so that no PropertyChanged is raised and nothing is saved.
        /// Candidates are tried in order: the environment home's DtConfig (connected only), the
        /// current DtConfigDir resolved to a full path, DtConfig beside Paths.AssemblyPath, and
        /// DtConfig under the directory name of Paths.AssemblyPath. The first one
        /// DtSearchUtil.DtConfigPathIsValid accepts wins.
        /// </summary>
        private void InitializeDtConfigDefaults()
        {
            var toTry = new List<string>
            {
                this.DtConfigDir,
                Path.Combine(Paths.AssemblyPath, "DtConfig"),
                Path.Combine(Path.GetDirectoryName(Paths.AssemblyPath), "DtConfig")
            };

            // This is a UI default for the control once it is opened for a case. So pick a real DtConfig for ourselves and be sane about it.
            if (this.Connected)
                toTry.Insert(0, Path.Combine(EdaCase.EdaEnvironment.SharedProperties.HomeDirectory, "DtConfig"));

            // FirstOrDefault yields null when no candidate is accepted, which is why validity is
            // tested again before the chosen directory is used.
            var dtConfigDir = toTry.FirstOrDefault(DtSearchUtil.DtConfigPathIsValid);

            if (this.Connected)
            {
                // For a connected case, the noise word and alphabet paths are moved into the
                // case's index home directory when the matching UseCase* flag, just loaded from
                // the repository, is set; otherwise they keep their current value. This happens
                // before the early return below, so it applies even when the DtConfig directory
                // stays the same.
                var caseIndexFilesDirectory = EdaCaseInfo.GetCaseDirectory(this.EdaCase.HomeDir, CaseDirectories.IndexHome);
                // Example: with _useCaseAlphabetFile true and an index directory idx, a field of
                // ..\DtConfig\default.abc becomes idx\default.abc. Only the file name of the old
                // path is kept.
                this._alphabetFile = GetCaseFilePath(caseIndexFilesDirectory, this._alphabetFile, this._useCaseAlphabetFile);
                this._noiseWordFile = GetCaseFilePath(caseIndexFilesDirectory, this._noiseWordFile, this._useCaseNoiseWordFile);
            }

            // The candidate is compared with the resolved full path from the DtConfigDir getter,
            // not the raw field, using ordinal string equality. A match means the current
            // directory is already the chosen one. In that case the noise and alphabet paths are
            // left as they are, including any case-file paths just set above.
            if (dtConfigDir == this.DtConfigDir)
                return;

            // On a switch to another valid directory, the directory field is replaced and the two
            // data file paths follow it, pointing at noise.dat and default.abc inside it.
            if (DtSearchUtil.DtConfigPathIsValid(dtConfigDir))
            {
                this._dtConfigDir = dtConfigDir;
                // A connected case that uses its own noise word file keeps the index-home path set
                // above. A disconnected instance always takes the DtConfig copy, because no case
                // path was computed for it.
                if (!this._useCaseNoiseWordFile || !this.Connected)
                {
                    this._noiseWordFile = Path.Combine(dtConfigDir, "noise.dat");
                }

                // Same rule for the alphabet file: only a connected case with UseCaseAlphabetFile
                // set keeps its index-home path.
                if (!this._useCaseAlphabetFile || !this.Connected)
                {
                    this._alphabetFile = Path.Combine(dtConfigDir, "default.abc");
                }
            }
        }

        /// <summary>
        /// Returns the case index copy of the file when useCaseFile is set, and the given default
        /// path otherwise. A true flag with a null directory gives an empty string from
        /// GetCaseIndexFilePath.
        /// </summary>
        private static string GetCaseFilePath(string caseIndexFilesDirectory, string defaultFilePath, bool useCaseFile)
        {
            if (useCaseFile)
                return GetCaseIndexFilePath(caseIndexFilesDirectory, defaultFilePath);

            return defaultFilePath;
        }

        /// <summary>
        /// Builds the path of a file with the same name as defaultFilePath inside the case index
        /// directory; the directory part of defaultFilePath is discarded. Example: directory idx
        /// and default ..\DtConfig\noise.dat give idx\noise.dat. A null directory returns an empty
        /// string rather than a path.
        /// </summary>
        public static string GetCaseIndexFilePath(string caseIndexFilesDirectory, string defaultFilePath)
        {
            if (caseIndexFilesDirectory == null)
            {
                return string.Empty;
            }

            string filename = System.IO.Path.GetFileName(defaultFilePath);
            string path = System.IO.Path.Combine(caseIndexFilesDirectory, filename);
            return path;
        }

        #endregion Constructors

        #region Configuration Properties

        // Database and Objects Behavior
        private int _schemaVersion = 1;
        /// <summary>
        /// SchemaVersion and InitialSchemaVersion each have their own backing field and are saved
        /// separately under their own change event.
        /// </summary>
        public int SchemaVersion { get { return _schemaVersion; } set { if (value == _schemaVersion) return; _schemaVersion = value; RaisePropertyChanged(); } }
        private int _initialSchemaVersion = 1;
        public int InitialSchemaVersion { get { return _initialSchemaVersion; } set { if (value == _initialSchemaVersion) return; _initialSchemaVersion = value; RaisePropertyChanged(); } }

        private string _uuid = string.Empty;
        public string Uuid { get { return _uuid; } set { if (value == _uuid) return; _uuid = value; RaisePropertyChanged(); } }
        private string _name = string.Empty;
        public string Name { get { return _name; } set { if (value == _name) return; _name = value; RaisePropertyChanged(); } }
        private bool _processingSessionsEnabled;
        public bool ProcessingSessionsEnabled { get { return _processingSessionsEnabled; } set { if (value == _processingSessionsEnabled) return; _processingSessionsEnabled = value; RaisePropertyChanged(); } }

        /// <summary>
        /// The two flags default to true. DeduplicationMethod has no initializer, so it starts at
        /// the enum's zero value.
        /// </summary>
        private bool _deduplicationEnabled = true;
        public bool DeduplicationEnabled { get { return _deduplicationEnabled; } set { if (value == _deduplicationEnabled) return; _deduplicationEnabled = value; RaisePropertyChanged(); } }
        private DeduplicationMethods _deduplicationMethod;
        public DeduplicationMethods DeduplicationMethod { get { return _deduplicationMethod; } set { if (value == _deduplicationMethod) return; _deduplicationMethod = value; RaisePropertyChanged(); } }
        private bool _duplicatePrioritizationEnabled = true;
        public bool DuplicatePrioritizationEnabled { get { return _duplicatePrioritizationEnabled; } set { if (value == _duplicatePrioritizationEnabled) return; _duplicatePrioritizationEnabled = value; RaisePropertyChanged(); } }

        private bool _nistIdentificationEnabled = true;
        public bool NistIdentificationEnabled { get { return _nistIdentificationEnabled; } set { if (value == _nistIdentificationEnabled) return; _nistIdentificationEnabled = value; RaisePropertyChanged(); } }

        /// <summary>
        /// With no initializer, AnalysisLevel starts at the AnalysisLevels value that corresponds
        /// to zero until a stored value is loaded.
        /// </summary>
        private AnalysisLevels _analysisLevel;
        public AnalysisLevels AnalysisLevel { get { return _analysisLevel; } set { if (value == _analysisLevel) return; _analysisLevel = value; RaisePropertyChanged(); } }
        private bool _analysisPerformsAllHashing = false;
        public bool AnalysisPerformsAllHashing { get { return _analysisPerformsAllHashing; } set { if (value == _analysisPerformsAllHashing) return; _analysisPerformsAllHashing = value; RaisePropertyChanged(); } }
        private bool _expandEmailAttachments = true;
        public bool ExpandEmailAttachments { get { return _expandEmailAttachments; } set { if (value == _expandEmailAttachments) return; _expandEmailAttachments = value; RaisePropertyChanged(); } }
        private bool _expandCompoundDocuments = true;
        public bool ExpandCompoundDocuments { get { return _expandCompoundDocuments; } set { if (value == _expandCompoundDocuments) return; _expandCompoundDocuments = value; RaisePropertyChanged(); } }
        /// <summary>
        /// While this is true, it also forces CacheArchiveFiles and CacheMailStores to read as
        /// true, through their getters below.
        /// </summary>
        private bool _inventoryContainers = true;
        public bool InventoryContainers { get { return _inventoryContainers; } set { if (value == _inventoryContainers) return; _inventoryContainers = value; RaisePropertyChanged(); } }
        private bool _cacheArchiveFiles = true;
        /// <summary>
        /// The getter ORs the stored flag with _inventoryContainers, but the setter compares
        /// against the field alone. Example: with InventoryContainers true and the field false, the
        /// getter returns true; assigning false then matches the field, so no event fires and
        /// nothing is saved. Assigning true changes the field, so the getter keeps returning true
        /// after InventoryContainers goes false.
        /// </summary>
        public bool CacheArchiveFiles { get { return this._cacheArchiveFiles || this._inventoryContainers; } set { if (value == _cacheArchiveFiles) return; _cacheArchiveFiles = value; RaisePropertyChanged(); } }
        private bool _cacheMailStores = true;
        /// <summary>
        /// Same rule as CacheArchiveFiles: turning this off only shows in the getter once
        /// InventoryContainers is false as well.
        /// </summary>
        public bool CacheMailStores { get { return this._cacheMailStores || this._inventoryContainers; } set { if (value == _cacheMailStores) return; _cacheMailStores = value; RaisePropertyChanged(); } }
        private int _cacheFilesMaxCount = 1000;
        public int CacheFilesMaxCount { get { return _cacheFilesMaxCount; } set { if (value == _cacheFilesMaxCount) return; _cacheFilesMaxCount = value; RaisePropertyChanged(); } }
        private int _minContainerInventoryEntries = 2;
        public int MinContainerInventoryEntries { get { return _minContainerInventoryEntries; } set { if (value == _minContainerInventoryEntries) return; _minContainerInventoryEntries = value; RaisePropertyChanged(); } }
        private int _minMailstoreInventoryEntries = 1000;
        public int MinMailstoreInventoryEntries { get { return _minMailstoreInventoryEntries; } set { if (value == _minMailstoreInventoryEntries) return; _minMailstoreInventoryEntries = value; RaisePropertyChanged(); } }
        /// <summary>
        /// The email and communication hashing batch sizes default to 500. Like every numeric
        /// setting here, the setter checks no range, so zero or negative values are stored as
        /// given.
        /// </summary>
        private int _emailHashingBatchSize = 500;
        public int EmailHashingBatchSize { get { return _emailHashingBatchSize; } set { if (_emailHashingBatchSize == value) return; _emailHashingBatchSize = value; RaisePropertyChanged(); } }
        private int _emailHashConfigTemplateId;
        public int EmailHashConfigTemplateId { get { return _emailHashConfigTemplateId; } set { if (value == _emailHashConfigTemplateId) return; _emailHashConfigTemplateId = value; RaisePropertyChanged(); } }
        /// <summary>
        /// Unlike Uuid and Name, which start empty, this field starts null, so code reading it must
        /// allow for null until a value is set or loaded.
        /// </summary>
        private string _emailHashConfigMemberHash;
        public string EmailHashConfigMemberHash { get { return _emailHashConfigMemberHash; } set { if (value == _emailHashConfigMemberHash) return; _emailHashConfigMemberHash = value; RaisePropertyChanged(); } }
        private int _emailHashConfigurationVersion;
        public int EmailHashConfigurationVersion { get { return _emailHashConfigurationVersion; } set { if (value == _emailHashConfigurationVersion) return; _emailHashConfigurationVersion = value; RaisePropertyChanged(); } }
        private int _emailHashingVersion = 3;
        public int EmailHashingVersion { get { return _emailHashingVersion; } set { if (value == _emailHashingVersion) return; _emailHashingVersion = value; RaisePropertyChanged(); } }
        private bool _hashEmailAttachments = true;
        public bool HashEmailAttachments { get { return this._hashEmailAttachments; } set { if (value == _hashEmailAttachments) return; _hashEmailAttachments = value; RaisePropertyChanged(); } }
        private bool _parseHeadersForSmtpAddresses = true;
        public bool ParseHeadersForSmtpAddresses { get { return _parseHeadersForSmtpAddresses; } set { if (value == _parseHeadersForSmtpAddresses) return; _parseHeadersForSmtpAddresses = value; RaisePropertyChanged(); } }
        private int _communicationHashingBatchSize = 500;
        public int CommunicationHashingBatchSize { get { return _communicationHashingBatchSize; } set { if (_communicationHashingBatchSize == value) return; _communicationHashingBatchSize = value; RaisePropertyChanged(); } }
        private bool _readyToRehash;
        public bool ReadyToRehash { get { return _readyToRehash; } set { if (value == _readyToRehash) return; _readyToRehash = value; RaisePropertyChanged(); } }
        private System.DateTime _minDateFilter = new System.DateTime(1970, 1, 1); // default to 1970 since .net cannot handle dates before 1753, or there is no value for null, this just gets saved off to settings report       
        public System.DateTime MinDateFilter { get { return _minDateFilter; } set { if (value == _minDateFilter) return; _minDateFilter = value; RaisePropertyChanged(); } }
        
        // If dtConfigDir is set to point to a specific location rather than the default relative path, it should remain and will be used rather than the one found on disk for the upgrade component.
        // This should allow a test system to point to another network share as needed for testing.
        // Case install should likely set up OK. We need to double check however that the dtConfigDir will work before assuming it will be.
        private string _dtConfigDir = @"..\DtConfig";
        /// <summary>
        /// The path to DtConfig containing the noise.dat and default.abc files. It can be relative or absolute;
        /// relative paths will resolve relative to IXVARO.Eda.dll.
        /// </summary>
        [RelativeTo(RelativeToLocations.IXVARO_Assembly)]
        public string DtConfigDir { get { return this._dtConfigDir.GetFullPath(Paths.AssemblyPath); } set { if (value == _dtConfigDir) return; _dtConfigDir = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Chooses between the DtConfig copy and the case index copy of the noise word file. It
        /// takes effect only in InitializeDtConfigDefaults, which runs once from the constructor,
        /// so changing it later does not move NoiseWordFile by itself.
        /// </summary>
        private bool _useCaseNoiseWordFile;
        public bool UseCaseNoiseWordFile { get { return this._useCaseNoiseWordFile; } set { if (value == _useCaseNoiseWordFile) return; _useCaseNoiseWordFile = value; RaisePropertyChanged(); } }
        /// <summary>
        /// The field keeps whatever was set or loaded, relative or absolute, while the getter
        /// returns it resolved against Paths.AssemblyPath. The setter compares with the raw field,
        /// so writing back the getter's full path counts as a change when the field held a relative
        /// path. Clone and Put can therefore store the absolute form in the target, and a connected
        /// target saves that form.
        /// </summary>
        private string _noiseWordFile = @"..\DtConfig\noise.dat";
        /// <summary>
        /// The path to DtConfig's noise.dat file. It can be relative or absolute; relative paths will resolve
        /// relative to IXVARO.Eda.dll.
        /// </summary>
        [RelativeTo(RelativeToLocations.IXVARO_Assembly)]
        public string NoiseWordFile { get { return this._noiseWordFile.GetFullPath(Paths.AssemblyPath); } set { if (value == _noiseWordFile) return; _noiseWordFile = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Counterpart of UseCaseNoiseWordFile for the alphabet file. It too is applied only during
        /// construction.
        /// </summary>
        private bool _useCaseAlphabetFile;
        public bool UseCaseAlphabetFile { get { return this._useCaseAlphabetFile; } set { if (value == _useCaseAlphabetFile) return; _useCaseAlphabetFile = value; RaisePropertyChanged(); } }
        /// <summary>
        /// Same split between the raw field and the resolved getter as NoiseWordFile.
        /// InitializeDtConfigDefaults writes this field directly, bypassing both the setter and the
        /// save.
        /// </summary>
        private string _alphabetFile = @"..\DtConfig\default.abc";
        /// <summary>
        /// The path to DtConfig's default.abc file. It can be relative or absolute; relative paths will resolve
        /// relative to IXVARO.Eda.dll.
        /// </summary>
        [RelativeTo(RelativeToLocations.IXVARO_Assembly)]
        public string AlphabetFile { get { return this._alphabetFile.GetFullPath(Paths.AssemblyPath); } set { if (value == _alphabetFile) return; _alphabetFile = value; RaisePropertyChanged(); } }

        private bool _languageRecognitionEnabled = true;
        public bool LanguageRecognitionEnabled { get { return this._languageRecognitionEnabled; } set { if (value == _languageRecognitionEnabled) return; _languageRecognitionEnabled = value; RaisePropertyChanged(); } }
        private bool _languageRecognitionCommonLanguages = true;
        public bool LanguageRecognitionCommonLanguages { get { return this._languageRecognitionCommonLanguages; } set { if (value == _languageRecognitionCommonLanguages) return; _languageRecognitionCommonLanguages = value; RaisePropertyChanged(); } }
        private int _languageRecognitionBytesToAnalyze;
        public int LanguageRecognitionBytesToAnalyze { get { return _languageRecognitionBytesToAnalyze; } set { if (value == _languageRecognitionBytesToAnalyze) return; _languageRecognitionBytesToAnalyze = value; RaisePropertyChanged(); } }
        private int _languageRecognitionBatchSize = 500;
        public int LanguageRecognitionBatchSize { get { return _languageRecognitionBatchSize; } set { if (_languageRecognitionBatchSize == value) return; _languageRecognitionBatchSize = value; RaisePropertyChanged(); } }
        private int _documentDeleteBatchSize = 10000;
        public int DocumentDeleteBatchSize { get { return _documentDeleteBatchSize; } set { if (_documentDeleteBatchSize == value) return; _documentDeleteBatchSize = value; RaisePropertyChanged(); } }
        private int _fileDeleteBatchSize = 1000;
        public int FileDeleteBatchSize { get { return _fileDeleteBatchSize; } set { if (_fileDeleteBatchSize == value) return; _fileDeleteBatchSize = value; RaisePropertyChanged(); } }
        private int _listingBatchSize = 50;
        public int ListingBatchSize { get { return _listingBatchSize; } set { if (value == _listingBatchSize) return; _listingBatchSize = value; RaisePropertyChanged(); } }
        private int _nearNativeImagingBatchSize = 50;
        public int NearNativeImagingBatchSize { get { return _nearNativeImagingBatchSize; } set { if (_nearNativeImagingBatchSize == value) return; _nearNativeImagingBatchSize = value; RaisePropertyChanged(); } }
        private int _expanderProgressSize = 1000;
        public int ExpanderProgressSize { get { return _expanderProgressSize; } set { if (value == _expanderProgressSize) return; _expanderProgressSize = value; RaisePropertyChanged(); } }
        
        private int _oversizedTextThresholdKB = 50;
        public int OversizedTextThresholdKB { get { return _oversizedTextThresholdKB; } set { if (value == _oversizedTextThresholdKB) return; _oversizedTextThresholdKB = value; RaisePropertyChanged(); } }

        private int _agentUpdateIntervalSeconds = 10;
        public int AgentUpdateIntervalSeconds { get { return _agentUpdateIntervalSeconds; } set { if (value == _agentUpdateIntervalSeconds) return; _agentUpdateIntervalSeconds = value; RaisePropertyChanged(); } }
        private int _pstOpenTimeoutSeconds = 1200; // 20 minutes
        public int PstOpenTimeoutSeconds { get { return _pstOpenTimeoutSeconds; } set { if (value == _pstOpenTimeoutSeconds) return; _pstOpenTimeoutSeconds = value; RaisePropertyChanged(); } }
        private bool _pstFavorContentConversionForPst = true;
        public bool PstFavorContentConversionForPst { get { return _pstFavorContentConversionForPst; } set { if (value == _pstFavorContentConversionForPst) return; _pstFavorContentConversionForPst = value; RaisePropertyChanged(); } }
        private bool _pstFavorContentConversionForAnsi = true;
        public bool PstFavorContentConversionForAnsi { get { return _pstFavorContentConversionForAnsi; } set { if (value == _pstFavorContentConversionForAnsi) return; _pstFavorContentConversionForAnsi = value; RaisePropertyChanged(); } }
        private bool _pstFavorContentConversionForMsg = false;
        public bool PstFavorContentConversionForMsg { get { return _pstFavorContentConversionForMsg; } set { if (value == _pstFavorContentConversionForMsg) return; _pstFavorContentConversionForMsg = value; RaisePropertyChanged(); } }
        private bool _pstFavorContentConversionForMime = true;
        public bool PstFavorContentConversionForMime { get { return _pstFavorContentConversionForMime; } set { if (value == _pstFavorContentConversionForMime) return; _pstFavorContentConversionForMime = value; RaisePropertyChanged(); } }

        /// <summary>
        /// The backing field for ProcessingType, whose property is declared further down. With no
        /// initializer it starts at the enum's zero value, and that value decides IsEdaProcessing
        /// and the other Is* flags for a fresh instance.
        /// </summary>
        private ProcessingType _processingType;
        private int _maxContainerIngestionAgents = 4;
        public int MaxContainerIngestionAgents { get { return _maxContainerIngestionAgents; } set { if (value == _maxContainerIngestionAgents) return; _maxContainerIngestionAgents = value; RaisePropertyChanged(); } }
        private bool _captureLastModFromArchives = true;
        public bool CaptureLastModFromArchives { get { return _captureLastModFromArchives; } set { if (value == _captureLastModFromArchives) return; _captureLastModFromArchives = value; RaisePropertyChanged(); } }
        private int _maxListingBufferMb = 100;
        public int MaxListingBufferMb { get { return _maxListingBufferMb; } set { if (value == _maxListingBufferMb) return; _maxListingBufferMb = value; RaisePropertyChanged(); } }
        private int _maxContentBufferMb = 25;
        public int MaxContentBufferMb { get { return _maxContentBufferMb; } set { if (value == _maxContentBufferMb) return; _maxContentBufferMb = value; RaisePropertyChanged(); } }
        private int _maxInputBufferMb = 25;
        public int MaxInputBufferMb { get { return _maxInputBufferMb; } set { if (value == _maxInputBufferMb) return; _maxInputBufferMb = value; RaisePropertyChanged(); } }
        private int _maxAgentAttempts = 2;
        public int MaxAgentAttempts { get { return _maxAgentAttempts; } set { if (value == _maxAgentAttempts) return; _maxAgentAttempts = value; RaisePropertyChanged(); } }
        /// <summary>
        /// 2,000,000,000 bytes is about 1.86 GiB (2,000,000,000 / 1,073,741,824).
        /// </summary>
        private long _maxAgentMemoryRetention = 2000000000; // ~2GB
        public long MaxAgentMemoryRetention { get { return _maxAgentMemoryRetention; } set { if (value == _maxAgentMemoryRetention) return; _maxAgentMemoryRetention = value; RaisePropertyChanged(); } }
        private int _inventoryWriteBatchSize = 100;
        public int InventoryWriteBatchSize { get { return _inventoryWriteBatchSize; } set { if (value == _inventoryWriteBatchSize) return; _inventoryWriteBatchSize = value; RaisePropertyChanged(); } }
        private bool _inventoryPerformFileIdent;
        public bool InventoryPerformFileIdent { get { return _inventoryPerformFileIdent; } set { if (value == _inventoryPerformFileIdent) return; _inventoryPerformFileIdent = value; RaisePropertyChanged(); } }
        private bool _includeMetadataInContent;
        public bool IncludeMetadataInContent { get { return _includeMetadataInContent; } set { if (value == _includeMetadataInContent) return; _includeMetadataInContent = value; RaisePropertyChanged(); } }
        private bool _extractExtendedMetadata = true;
        public bool ExtractExtendedMetadata { get { return _extractExtendedMetadata; } set { if (value == _extractExtendedMetadata) return; _extractExtendedMetadata = value; RaisePropertyChanged(); } }
        private bool _extractCustomMetadataPDF;
        public bool ExtractCustomMetadataPDF { get { return _extractCustomMetadataPDF; } set { if (value == _extractCustomMetadataPDF) return; _extractCustomMetadataPDF = value; RaisePropertyChanged(); } }
        private bool _extractCustomMetadataOffice;
        public bool ExtractCustomMetadataOffice { get { return _extractCustomMetadataOffice; } set { if (value == _extractCustomMetadataOffice) return; _extractCustomMetadataOffice = value; RaisePropertyChanged(); } }
        private bool _extractExifMetadata;
        public bool ExtractExifMetadata { get { return _extractExifMetadata; } set { if (value == _extractExifMetadata) return; _extractExifMetadata = value; RaisePropertyChanged(); } }
        private bool _identifyHiddenText;
        public bool IdentifyHiddenText { get { return _identifyHiddenText; } set { if (value == _identifyHiddenText) return; _identifyHiddenText = value; RaisePropertyChanged(); } }
        private bool _sanitizeMetadataDates = true;
        public bool SanitizeMetadataDates { get { return _sanitizeMetadataDates; } set { if (value == _sanitizeMetadataDates) return; _sanitizeMetadataDates = value; RaisePropertyChanged(); } }
        /// <summary>
        /// The list setter has no equality check and raises on every assignment, even of the same
        /// list. Adding or removing entries in place raises nothing, so on a connected instance
        /// such edits are not saved until the property is assigned again. MaxPasswords is a
        /// separate setting and is not enforced here.
        /// </summary>
        private List<string> _passwords = new List<string>();
        public List<string> Passwords { get { return _passwords; } set { _passwords = value; RaisePropertyChanged(); } }
        private int _maxTags = 1000;
        public int MaxTags { get { return _maxTags; } set { if (value == _maxTags) return; _maxTags = value; RaisePropertyChanged(); } }
        private int _maxPasswords = 500;
        public int MaxPasswords { get { return _maxPasswords; } set { if (value == _maxPasswords) return; _maxPasswords = value; RaisePropertyChanged(); } }

        private bool _legacyArchiveExport = false;
        public bool LegacyArchiveExport { get { return _legacyArchiveExport; } set { if (value == _legacyArchiveExport) return; _legacyArchiveExport = value; RaisePropertyChanged(); } }
        private int _fileHashFilterCacheSize = 100000;
        public int FileHashFilterCacheSize { get { return _fileHashFilterCacheSize; } set { if (value == _fileHashFilterCacheSize) return; _fileHashFilterCacheSize = value; RaisePropertyChanged(); } }
        private int _commandTimeout = 1500;
        public int CommandTimeout { get { return _commandTimeout; } set { if (value == _commandTimeout) return; _commandTimeout = value; RaisePropertyChanged(); } }
        private int _longCommandTimeout = 7200;
        public int LongCommandTimeout { get { return _longCommandTimeout; } set { if (value == _longCommandTimeout) return; _longCommandTimeout = value; RaisePropertyChanged(); } }
        private int _exporterBatchSize = 50;
        public int ExporterBatchSize { get { return _exporterBatchSize; } set { if (_exporterBatchSize == value) return; _exporterBatchSize = value; RaisePropertyChanged(); } }
        private int _exporterFamilyBatchSize = 500;
        public int ExporterFamilyBatchSize { get { return _exporterFamilyBatchSize; } set { if (_exporterFamilyBatchSize == value) return; _exporterFamilyBatchSize = value; RaisePropertyChanged(); } }
        private int _nearDupeComparisonThreshold = 85;
        public int NearDupeComparisonThreshold { get { return _nearDupeComparisonThreshold; } set { if (value == _nearDupeComparisonThreshold) return; _nearDupeComparisonThreshold = value; RaisePropertyChanged(); } }
        /// <summary>
        /// NearDupeDelay doubles as the on/off switch: NearDupeEnabled is true for every delay
        /// other than WaitForUser, so the default leaves near-dupe disabled. The derived flag has
        /// no setter and raises no event of its own.
        /// </summary>
        private ProcessDelayActions _nearDupeDelay = ProcessDelayActions.WaitForUser;
        public ProcessDelayActions NearDupeDelay { get { return _nearDupeDelay; } set { if (value == _nearDupeDelay) return; _nearDupeDelay = value; RaisePropertyChanged(); } }
        [Browsable(false)]
        public bool NearDupeEnabled { get { return this.NearDupeDelay != ProcessDelayActions.WaitForUser; } }
        /// <summary>
        /// Same scheme as near-dupe: EmailThreadingEnabled is false while this stays at its
        /// WaitForUser default.
        /// </summary>
        private ProcessDelayActions _emailThreadingDelay = ProcessDelayActions.WaitForUser;
        public ProcessDelayActions EmailThreadingDelay { get { return _emailThreadingDelay; } set { if (value == _emailThreadingDelay) return; _emailThreadingDelay = value; RaisePropertyChanged(); } }
        [Browsable(false)]
        public bool EmailThreadingEnabled { get { return this.EmailThreadingDelay != ProcessDelayActions.WaitForUser; } }
        private bool _indexingEnabled = true;
        public bool IndexingEnabled { get { return _indexingEnabled; } set { if (value == _indexingEnabled) return; _indexingEnabled = value; RaisePropertyChanged(); } }
        private string _timeZoneId = TimeZoneInfo.Utc.Id; // for case processing purposes only
        public string TimeZoneId { get { return _timeZoneId; } set { if (value == _timeZoneId) return; _timeZoneId = value; RaisePropertyChanged(); } }
        /// <summary>
        /// The agent limits are stored as strings, not ints, so any text assigned or loaded is kept
        /// exactly as given.
        /// </summary>
        private string _maxAnalysisAgents = "0";
        public string MaxAnalysisAgents { get { return _maxAnalysisAgents; } set { if (value == _maxAnalysisAgents) return; _maxAnalysisAgents = value; RaisePropertyChanged(); } }
        private string _maxOcrAgents = "0";
        public string MaxOcrAgents { get { return _maxOcrAgents; } set { if (value == _maxOcrAgents) return; _maxOcrAgents = value; RaisePropertyChanged(); } }
        private string _maxExportAgents = "16";
        public string MaxExportAgents { get { return _maxExportAgents; } set { if (value == _maxExportAgents) return; _maxExportAgents = value; RaisePropertyChanged(); } }
        private string _maxNearNativeImagingAgents = "10";
        public string MaxNearNativeImagingAgents { get { return _maxNearNativeImagingAgents; } set { if (value == _maxNearNativeImagingAgents) return; _maxNearNativeImagingAgents = value; RaisePropertyChanged(); } }
        private PstIngestionTools _pstIngestionTool = PstIngestionTools.CustomEngine;
        public PstIngestionTools PstIngestionTool { get { return _pstIngestionTool; } set { if (value == _pstIngestionTool) return; _pstIngestionTool = value; RaisePropertyChanged(); } }
        private bool _updateDbStats = true;
        public bool UpdateDbStats { get { return _updateDbStats; } set { if (value == _updateDbStats) return; _updateDbStats = value; RaisePropertyChanged(); } }
        private int _lotusNotesDbOpenDelayMs = 1000;
        public int LotusNotesDbOpenDelayMs { get { return _lotusNotesDbOpenDelayMs; } set { if (value == _lotusNotesDbOpenDelayMs) return; _lotusNotesDbOpenDelayMs = value; RaisePropertyChanged(); } }
        private bool _turboImportIntoIXVARO = true; // true for importing Turboored files into IXVARO, false for importing without IXVARO
        private bool _assignSuspectExtensions = false;
        public bool AssignSuspectExtensions { get { return _assignSuspectExtensions; } set { if (value == _assignSuspectExtensions) return; _assignSuspectExtensions = value; RaisePropertyChanged(); } }
        public ProcessingType ProcessingType { get { return _processingType; } set { if (value == _processingType) return; _processingType = value; RaisePropertyChanged(); } }
        public bool TurboImportIntoIXVARO { get { return _turboImportIntoIXVARO; } set { if (value == _turboImportIntoIXVARO) return; _turboImportIntoIXVARO = value; RaisePropertyChanged(); } }

        /// <summary>
        /// These Is* flags are computed from ProcessingType and TurboImportIntoIXVARO. Being marked
        /// not browsable keeps them out of persistence.
        /// </summary>
        [Browsable(false)]
        public bool IsEdaProcessing { get { return this.ProcessingType == ProcessingType.Eda; } }
        [Browsable(false)]
        public bool IsTurboImportProcessing { get { return this.ProcessingType == ProcessingType.TurboImport; } }
        /// <summary>
        /// True only for TurboImport processing with TurboImportIntoIXVARO also set. Changing
        /// either input alters it, but subscribers get events only under the names of the two
        /// inputs, never under this flag's name.
        /// </summary>
        [Browsable(false)]
        public bool IsTurboImportProcessingIntoIXVARO { get { return this.ProcessingType == ProcessingType.TurboImport && this.TurboImportIntoIXVARO; } }
        [Browsable(false)]
        public bool IsPriviDorProcessing { get { return this.ProcessingType == ProcessingType.DalveVan; } }
                               
        // EDL Settings
        private int _edlCompatibilityBatchSize = 100;
        public int EDLCompatibilityBatchSize { get { return _edlCompatibilityBatchSize; } set { if (_edlCompatibilityBatchSize == value) return; _edlCompatibilityBatchSize = value; RaisePropertyChanged(); } }
        private bool _edlCompatibilityEnabled;
        public bool EDLCompatibilityEnabled { get { return _edlCompatibilityEnabled; } set { if (_edlCompatibilityEnabled == value) return; _edlCompatibilityEnabled = value; RaisePropertyChanged(); } }
        private bool _edlCompatibilityAttachmentHashes;
        public bool EDLCompatibilityAttachmentHashes { get { return _edlCompatibilityAttachmentHashes; } set { if (_edlCompatibilityAttachmentHashes == value) return; _edlCompatibilityAttachmentHashes = value; RaisePropertyChanged(); } }
        private bool _edlCompatibilityIsSHA1Hash;
        public bool EDLCompatibilityIsSHA1Hash { get { return _edlCompatibilityIsSHA1Hash; } set { if (_edlCompatibilityIsSHA1Hash == value) return; _edlCompatibilityIsSHA1Hash = value; RaisePropertyChanged(); } }
        private bool _edlCompatibilityIsCustodianLevel;
        public bool EDLCompatibilityIsCustodianLevel { get { return _edlCompatibilityIsCustodianLevel; } set { if (_edlCompatibilityIsCustodianLevel == value) return; _edlCompatibilityIsCustodianLevel = value; RaisePropertyChanged(); } }
        private bool _edlCompatibilityIsPreserveX400 = true;
        public bool EDLCompatibilityIsPreserveX400 { get { return _edlCompatibilityIsPreserveX400; } set { if (_edlCompatibilityIsPreserveX400 == value) return; _edlCompatibilityIsPreserveX400 = value; RaisePropertyChanged(); } }
        private bool _edlCompatibilityIsX400Legacy;
        public bool EDLCompatibilityIsX400Legacy { get { return _edlCompatibilityIsX400Legacy; } set { if (_edlCompatibilityIsX400Legacy == value) return; _edlCompatibilityIsX400Legacy = value; RaisePropertyChanged(); } }
        private bool edlCompatibilityLoggingEnabled = false;
        public bool EDLCompatibilityLoggingEnabled { get { return edlCompatibilityLoggingEnabled; } set { if (edlCompatibilityLoggingEnabled == value) return; edlCompatibilityLoggingEnabled = value; RaisePropertyChanged(); } }
        private int edlCompatibilityAddStoreTimeoutSeconds = 60;
        public int EDLCompatibilityAddStoreTimeoutSeconds { get { return edlCompatibilityAddStoreTimeoutSeconds; } set { if (edlCompatibilityAddStoreTimeoutSeconds == value) return; edlCompatibilityAddStoreTimeoutSeconds = value; RaisePropertyChanged(); } }
        private int edlCompatibilityMaxAgents = 16;
        public int EDLCompatibilityMaxAgents { get { return edlCompatibilityMaxAgents; } set { if (value == edlCompatibilityMaxAgents) return; edlCompatibilityMaxAgents = value; RaisePropertyChanged(); } }
        private int edlCompatibilityAgentMaxAttempts = 2;
        public int EDLCompatibilityAgentMaxAttempts { get { return edlCompatibilityAgentMaxAttempts; } set { if (value == edlCompatibilityAgentMaxAttempts) return; edlCompatibilityAgentMaxAttempts = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Maps the two EDL flags onto a deduplication method: custodian level picks a Custodian
        /// variant, and the SHA1 flag picks Sha1 over Md5. Example: IsCustodianLevel true with
        /// IsSHA1Hash false gives Md5Custodian; both false, the defaults, give Md5. It is computed
        /// on every read, is never stored, and is independent of DeduplicationMethod.
        /// </summary>
        [Browsable(false)]
        public DeduplicationMethods EDLCompatibilityDedupMethod
        {
            get
            {
                if (this.EDLCompatibilityIsCustodianLevel == true)
                {
                    if (this.EDLCompatibilityIsSHA1Hash == true)
                    {
                        return DeduplicationMethods.Sha1Custodian;
                    }
                    else
                    {
                        return DeduplicationMethods.Md5Custodian;
                    }
                }
                else
                {
                    if (this.EDLCompatibilityIsSHA1Hash == true)
                    {
                        return DeduplicationMethods.Sha1;
                    }
                    else
                    {
                        return DeduplicationMethods.Md5;
                    }
                }
            }
        }

        // UFDR import settings
        private bool ufdrImportChats = true;
        public bool UfdrImportChats { get { return ufdrImportChats; } set { if (ufdrImportChats == value) return; ufdrImportChats = value; RaisePropertyChanged(); } }

        private bool ufdrImportCallLogs = true;
        public bool UfdrImportCallLogs { get { return ufdrImportCallLogs; } set { if (ufdrImportCallLogs == value) return; ufdrImportCallLogs = value; RaisePropertyChanged(); } }

        private bool ufdrImportVoiceMails = true;
        public bool UfdrImportVoiceMails { get { return ufdrImportVoiceMails; } set { if (ufdrImportVoiceMails == value) return; ufdrImportVoiceMails = value; RaisePropertyChanged(); } }

        private int ufdrMaxAttachmentSizeMB = -1;
        public int UfdrMaxAttachmentSizeMB { get { return ufdrMaxAttachmentSizeMB; } set { if (ufdrMaxAttachmentSizeMB == value) return; ufdrMaxAttachmentSizeMB = value; RaisePropertyChanged(); } }

        private int ufdrRecordsPerChunk = 5000;
        public int UfdrRecordsPerChunk { get { return ufdrRecordsPerChunk; } set { if (ufdrRecordsPerChunk == value) return; ufdrRecordsPerChunk = value; RaisePropertyChanged(); } }

        // File Filtering Settings

        // Default this to true since its benefit should outweight its negative impact on performance.  Connected to AnalysisLevel since it uses filetype identification.  Must be true to enable FileTypeFiltering.
        private bool _exceptionsForConditionalAnalysis = true;
        public bool ExceptionsForConditionalAnalysis { get { return _exceptionsForConditionalAnalysis; } set { if (value == _exceptionsForConditionalAnalysis) return; _exceptionsForConditionalAnalysis = value; RaisePropertyChanged(); } }

        private bool _exceptionLoggingForSqlDeadlocks = false;
        public bool ExceptionLoggingForSqlDeadlocks { get { return _exceptionLoggingForSqlDeadlocks; } set { if (value == _exceptionLoggingForSqlDeadlocks) return; _exceptionLoggingForSqlDeadlocks = value; RaisePropertyChanged(); } }

        private FilterProcessingLevels _filterProcessingLevel;
        public FilterProcessingLevels FilterProcessingLevel { get { return _filterProcessingLevel; } set { if (value == _filterProcessingLevel) return; _filterProcessingLevel = value; RaisePropertyChanged(); } }
        private bool _fileTypeFilteringEnabled = true;
        /// <summary>
        /// Uses SetProperty instead of the inline pattern, with the same effect: object.Equals
        /// guards the change and CallerMemberName supplies the property name.
        /// </summary>
        public bool FileTypeFilteringEnabled { get { return _fileTypeFilteringEnabled; } set { this.SetProperty(ref _fileTypeFilteringEnabled, value); } }
        private bool _includeUnspecifiedFileTypes = true;
        public bool IncludeUnspecifiedFileTypes { get { return _includeUnspecifiedFileTypes; } set { this.SetProperty(ref _includeUnspecifiedFileTypes, value); } }

        // OCR Settings
        private bool _queueOcrDuringAnalysis = false;
        /// <summary>
        /// Queues the PDFs and other document types for OCR based on the specified conditions during analysis.
        /// </summary>
        public bool QueueForOcrDuringAnalysis { get { return _queueOcrDuringAnalysis; } set { if (value == _queueOcrDuringAnalysis) return; _queueOcrDuringAnalysis = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Each instance builds its own list from Util.Dps.ValidOcrFileTypes at construction,
        /// converting each entry to its string form. AnalysisOcrFileTypes and
        /// ActiveOcrFileTypeFilters start as two separate lists with the same content, so editing
        /// one in place does not alter the other.
        /// </summary>
        private List<string> _analysisOcrFileTypes = Util.Dps.ValidOcrFileTypes.ToList().ConvertAll(i => i.ToString());
        public List<string> AnalysisOcrFileTypes { get { return _analysisOcrFileTypes; } set { _analysisOcrFileTypes = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Starts at 0. Its setter raises PropertyChanged on every assignment, even of the same
        /// value, so a connected instance saves it each time it is set.
        /// </summary>
        private int _ocrMaxAllowableTextSize;
        public int OcrMaxAllowableTextSize { get { return this._ocrMaxAllowableTextSize; } set { this._ocrMaxAllowableTextSize = value; RaisePropertyChanged(); } }

        /// <summary>
        /// OcrLimitOcrWithTextAndImages
        /// If OcrLimitOcrWithTextAndImages is true then the results by the image extractor are passed to OCR if 
        /// the OcrMaxAllowableTextSize has been reached for the contents extractor (a.k.a. conversion extractor);
        /// if false then all results by the image extractor are passed to OCR.
        /// </summary>
        private bool _ocrLimitOcrWithTextAndImages = false;
        /// <summary>
        /// Like OcrMaxAllowableTextSize, this setter always raises, with no equality check.
        /// </summary>
        public bool OcrLimitOcrWithTextAndImages { get { return this._ocrLimitOcrWithTextAndImages; } set { this._ocrLimitOcrWithTextAndImages = value; RaisePropertyChanged(); } }
        
        private List<string> _activeOcrFileTypeFilters = Util.Dps.ValidOcrFileTypes.ToList().ConvertAll(i => i.ToString());
        public List<string> ActiveOcrFileTypeFilters { get { return _activeOcrFileTypeFilters; } set { _activeOcrFileTypeFilters = value; RaisePropertyChanged(); } }
        private int _ocrDocumentScope = 0;
        public int OcrDocumentScope { get { return _ocrDocumentScope; } set { if (value == _ocrDocumentScope) return; _ocrDocumentScope = value; RaisePropertyChanged(); } }

        private EdaOcrConfiguration.OcrEngines _ocrEngineId = EdaOcrConfiguration.OcrEngines.Expervision;
        public EdaOcrConfiguration.OcrEngines OcrEngineId { get { return _ocrEngineId; } set { if (value == _ocrEngineId) return; _ocrEngineId = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Starts with the string names of two engines and is persisted like the other setting
        /// lists. GetEdaOcrConfiguration does not consult it; it matches only on OcrEngineId.
        /// </summary>
        private List<string> _validOcrEngines = new List<string>
        {
            EdaOcrConfiguration.OcrEngines.Expervision.ToString(),
            EdaOcrConfiguration.OcrEngines.Abbyy.ToString()
        };
        public List<string> ValidOcrEngines { get { return _validOcrEngines; } set { _validOcrEngines = value; RaisePropertyChanged(); } }

        private bool _ocrAutoDeskew = true;
        public bool OcrAutoDeskew { get { return _ocrAutoDeskew; } set { if (value == _ocrAutoDeskew) return; _ocrAutoDeskew = value; RaisePropertyChanged(); } }
        /// <summary>
        /// The OCR option enums are stored as ints, so a loaded or assigned value is not checked
        /// against the enum. GetEdaOcrConfiguration passes these ints through unchanged.
        /// </summary>
        private int _ocrAutoRotate = (int)OcrRotationOptions.DetectAndCorrect;
        public int OcrAutoRotate { get { return _ocrAutoRotate; } set { if (value == _ocrAutoRotate) return; _ocrAutoRotate = value; RaisePropertyChanged(); } }
        private int _ocrLanguage = (int)OcrLanguageIdentificationOptions.EnglishOptional;
        public int OcrLanguage { get { return _ocrLanguage; } set { if (value == _ocrLanguage) return; _ocrLanguage = value; RaisePropertyChanged(); } }
        private int _ocrPageLayout = (int)OcrPageLayoutRecognitionOptions.Auto;
        public int OcrPageLayout { get { return _ocrPageLayout; } set { if (value == _ocrPageLayout) return; _ocrPageLayout = value; RaisePropertyChanged(); } }
        private int _ocrPageQuality = (int)OcrPageQualityOptions.Balanced;
        public int OcrPageQuality { get { return _ocrPageQuality; } set { if (value == _ocrPageQuality) return; _ocrPageQuality = value; RaisePropertyChanged(); } }
        /// <summary>
        /// This flag and the image clean-up flags below are persisted like any setting but are not
        /// among the values GetEdaOcrConfiguration copies.
        /// </summary>
        private bool _ocrSkipEncryptedFiles = true;
        public bool OcrSkipEncryptedFiles { get { return _ocrSkipEncryptedFiles; } set { if (value == _ocrSkipEncryptedFiles) return; _ocrSkipEncryptedFiles = value; RaisePropertyChanged(); } }
        private bool _ocrAutoInvert = true;
        public bool OcrAutoInvert { get { return _ocrAutoInvert; } set { if (value == _ocrAutoInvert) return; _ocrAutoInvert = value; RaisePropertyChanged(); } }
        private bool _ocrClearBorder = true;
        public bool OcrClearBorder { get { return _ocrClearBorder; } set { if (value == _ocrClearBorder) return; _ocrClearBorder = value; RaisePropertyChanged(); } }
        private bool _ocrDespeckle = true;
        public bool OcrDespeckle { get { return _ocrDespeckle; } set { if (value == _ocrDespeckle) return; _ocrDespeckle = value; RaisePropertyChanged(); } }
        private bool _ocrHalfToneRemoval = true;
        public bool OcrHalfToneRemoval { get { return _ocrHalfToneRemoval; } set { if (value == _ocrHalfToneRemoval) return; _ocrHalfToneRemoval = value; RaisePropertyChanged(); } }
        private bool _ocrHolePunchRemoval = true;
        public bool OcrHolePunchRemoval { get { return _ocrHolePunchRemoval; } set { if (value == _ocrHolePunchRemoval) return; _ocrHolePunchRemoval = value; RaisePropertyChanged(); } }

        // Exporter Settings
        private string _activeExportId = null;
        public string ActiveExportId
        {
            get { return this._activeExportId; }
            set { if (value == this._activeExportId) return; this._activeExportId = value; this.RaisePropertyChanged(); }
        }

        private string _exportProfile = null;
        public string ExportProfile { get { return this._exportProfile; } set { if (value == this._exportProfile) return; this._exportProfile = value; this.RaisePropertyChanged(); } }

        private ExportHeaderFormat _exportHeaderFormatDefault = ExportHeaderFormat.Standard;
        public ExportHeaderFormat ExportHeaderFormatDefault { get { return this._exportHeaderFormatDefault; } set { if (value == this._exportHeaderFormatDefault) return; this._exportHeaderFormatDefault = value; this.RaisePropertyChanged(); } }

        private ExportDuplicateHandling _exportDuplicateHandling;
        public ExportDuplicateHandling ExportDuplicateHandling { get { return _exportDuplicateHandling; } set { if (value == _exportDuplicateHandling) return; _exportDuplicateHandling = value; RaisePropertyChanged(); } }

        private string _ixvaroCaseDir = null;
        public string IxvaroCaseDir { get { return _ixvaroCaseDir; } set { if (value == _ixvaroCaseDir) return; _ixvaroCaseDir = value; RaisePropertyChanged(); } }

        private int _ixvaroDirectExportVersion = 2;
        public int IxvaroDirectExportVersion { get { return _ixvaroDirectExportVersion; } set { if (value == _ixvaroDirectExportVersion) return; _ixvaroDirectExportVersion = value; RaisePropertyChanged(); } }

        private string _ixvaroDirectExportPoison = string.Empty;
        public string IxvaroDirectExportPoison { get { return _ixvaroDirectExportPoison; } set { if (value == _ixvaroDirectExportPoison) return; _ixvaroDirectExportPoison = value; RaisePropertyChanged(); } }

        private string _ixvaroDirectExportCrash = string.Empty;
        public string IxvaroDirectExportCrash { get { return _ixvaroDirectExportCrash; } set { if (value == _ixvaroDirectExportCrash) return; _ixvaroDirectExportCrash = value; RaisePropertyChanged(); } }     

        private bool _showIxvaroPreDiscoveryExport = false;
        public bool ShowIxvaroPreDiscoveryExport { get { return this._showIxvaroPreDiscoveryExport; } set { if (value == _showIxvaroPreDiscoveryExport) return; _showIxvaroPreDiscoveryExport = value; RaisePropertyChanged(); } }
        
        private int _ReviewDocumentTimeout = 300;
        public int ReviewDocumentTimeout { get { return _ReviewDocumentTimeout; } set { if (value == _ReviewDocumentTimeout) return; _ReviewDocumentTimeout = value; RaisePropertyChanged(); } }

        // Indexing Properties
        private IndexItemFields _excludedIndexFields;
        public IndexItemFields ExcludedIndexFields { get { return _excludedIndexFields; } set { if (value == _excludedIndexFields) return; _excludedIndexFields = value; RaisePropertyChanged(); } }

        private bool _searchSynonyms = false;
        public bool SearchSynonyms { get { return _searchSynonyms; } set { if (value == _searchSynonyms) return; _searchSynonyms = value; RaisePropertyChanged(); } }

        private bool _wordNetRelated = false;
        public bool WordNetRelated { get { return _wordNetRelated; } set { if (value == _wordNetRelated) return; _wordNetRelated = value; RaisePropertyChanged(); } }

        private bool _wordNetSynonyms = false;
        public bool WordNetSynonyms { get { return _wordNetSynonyms; } set { if (value == _wordNetSynonyms) return; _wordNetSynonyms = value; RaisePropertyChanged(); } }

        private bool _userSynonyms = false;
        public bool UserSynonyms { get { return _userSynonyms; } set { if (value == _userSynonyms) return; _userSynonyms = value; RaisePropertyChanged(); } }

        private int _maxStoredFieldSize = 8192;
        public int MaxStoredFieldSize { get { return _maxStoredFieldSize; } set { if (value == _maxStoredFieldSize) return; _maxStoredFieldSize = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Starts at 2000, the same number as DefaultIndexerBatchSize.
        /// </summary>
        private int _indexerBatchSize = 2000;
        public int IndexerBatchSize { get { return _indexerBatchSize; } set { if (value == _indexerBatchSize) return; _indexerBatchSize = value; RaisePropertyChanged(); } }

        private int _numberOfSearchWorkers;
        public int NumberOfSearchWorkers { get { return this._numberOfSearchWorkers; } set { if (this._numberOfSearchWorkers != value) { this._numberOfSearchWorkers = value; RaisePropertyChanged(); } } }

        private int _numberOfIndexWorkers;
        public int NumberOfIndexWorkers { get { return _numberOfIndexWorkers; } set { if (value == _numberOfIndexWorkers) return; _numberOfIndexWorkers = value; RaisePropertyChanged(); } }

        private int _maxIndexerAttempts = 5;
        public int MaxIndexerAttempts { get { return _maxIndexerAttempts; } set { if (value == _maxIndexerAttempts) return; _maxIndexerAttempts = value; RaisePropertyChanged(); } }

        private int _maxExportIoErrors = 1000;
        public int MaxExportIoErrors { get { return _maxExportIoErrors; } set { if (value == _maxExportIoErrors) return; _maxExportIoErrors = value; RaisePropertyChanged(); } }
                                                                                   
        private int _verifyIndexTimeoutMinutes = 60;
        public int VerifyIndexTimeoutMinutes { get { return _verifyIndexTimeoutMinutes; } set { if (value == _verifyIndexTimeoutMinutes) return; _verifyIndexTimeoutMinutes = value; RaisePropertyChanged(); } }

        private int _maxDocumentsPerIndex = 250000;
        public int MaxDocumentsPerIndex { get { return _maxDocumentsPerIndex; } set { if (value == _maxDocumentsPerIndex) return; _maxDocumentsPerIndex = value; RaisePropertyChanged(); } }

        private int _indexerBatchPartitionSize = 25000;
        public int IndexerBatchPartitionSize { get { return _indexerBatchPartitionSize; } set { if (value == _indexerBatchPartitionSize) return; _indexerBatchPartitionSize = value; RaisePropertyChanged(); } }

        private int _maxIndexCount = 32;
        public int MaxIndexCount { get { return _maxIndexCount; } set { if (value == _maxIndexCount) return; _maxIndexCount = value; RaisePropertyChanged(); } }

        private bool _autoRecognizeDates = true;
        public bool AutoRecognizeDates { get { return _autoRecognizeDates; } set { if (value == _autoRecognizeDates) return; _autoRecognizeDates = value; RaisePropertyChanged(); } }

        private bool _autoBreakCJK;
        public bool AutoBreakCJK { get { return _autoBreakCJK; } set { if (value == _autoBreakCJK) return; _autoBreakCJK = value; RaisePropertyChanged(); } }

        private bool _useLocalTempFolder = true;
        public bool UseLocalTempFolder { get { return _useLocalTempFolder; } set { if (value == _useLocalTempFolder) return; _useLocalTempFolder = value; RaisePropertyChanged(); } }

        private BinaryFileSettingsEnum _binaryFiles = BinaryFileSettingsEnum.dtsoFilterBinaryUnicode;
        public BinaryFileSettingsEnum BinaryFiles { get { return _binaryFiles; } set { if (value == _binaryFiles) return; _binaryFiles = value; RaisePropertyChanged(); } }
        
        /// <summary>
        /// 2048 * 100000 is 204,800,000 bytes, about 195.3 MiB, matching DefaultMaxContentSize.
        /// </summary>
        private int _maxContentSize = 2048 * 100000; // 200 MB
        public int MaxContentSize { get { return _maxContentSize; } set { if (value == _maxContentSize) return; _maxContentSize = value; RaisePropertyChanged(); } }
        /// <summary>
        /// 1024 * 1024 * 500 is evaluated in int arithmetic as 524,288,000, well inside int range,
        /// and then widened to long.
        /// </summary>
        private long _maxForegroundActionSize = 1024 * 1024 * 500; // 500 MB
        public long MaxForegroundActionSize { get { return _maxForegroundActionSize; } set { if (value == _maxForegroundActionSize) return; _maxForegroundActionSize = value; RaisePropertyChanged(); } }
        /// <summary>
        /// 2 * 60 * 60 = 7,200 seconds.
        /// </summary>
        private int _backgroundActionTimeout = 2 * 60 * 60; // 2 hours in seconds
        public int BackgroundActionTimeout { get { return _backgroundActionTimeout; } set { if (value == _backgroundActionTimeout) return; _backgroundActionTimeout = value; RaisePropertyChanged(); } }
        private bool _indexTextUpToMax = true;
        public bool IndexTextUpToMax { get { return _indexTextUpToMax; } set { if (value == _indexTextUpToMax) return; _indexTextUpToMax = value; RaisePropertyChanged(); } }
        /// <summary>
        /// The two flags are combined with a bitwise OR, so both options start enabled.
        /// </summary>
        private FieldFlagsEnum _fieldFlags = FieldFlagsEnum.AutoCreateFilterFirstField | FieldFlagsEnum.StoredOnly;
        public FieldFlagsEnum FieldFlags { get { return _fieldFlags; } set { if (value == _fieldFlags) return; _fieldFlags = value; RaisePropertyChanged(); } }

        private string _privateDir = string.Empty;
        /// <summary>
        /// An empty field or the literal %TEMP% makes the getter return PathUtils.GetTempPath()
        /// instead, so readers never see either placeholder, while the setter still stores and
        /// compares the raw value. Example: assigning %TEMP% stores %TEMP% but reads back as the
        /// temp path. Clone or Put would then write that resolved temp path into the target's
        /// field.
        /// </summary>
        [RelativeTo(RelativeToLocations.IXVARO_UserDocuments)]
        public string PrivateDir { get { return (!string.IsNullOrEmpty(this._privateDir) && this._privateDir != "%TEMP%") ? this._privateDir : PathUtils.GetTempPath(); } set { if (value == _privateDir) return; _privateDir = value; RaisePropertyChanged(); } }
        private TextFlagsEnum _textFlags = TextFlagsEnum.dtsoTfSkipNumericValues;
        public TextFlagsEnum TextFlags { get { return _textFlags; } set { if (value == _textFlags) return; _textFlags = value; RaisePropertyChanged(); } }
        private HyphenSettingsEnum _hyphens = HyphenSettingsEnum.dtsoHyphenAsSpace;
        public HyphenSettingsEnum Hyphens { get { return _hyphens; } set { if (value == _hyphens) return; _hyphens = value; RaisePropertyChanged(); } }
        private bool _createRelativePaths = true;
        public bool CreateRelativePaths { get { return _createRelativePaths; } set { if (value == _createRelativePaths) return; _createRelativePaths = value; RaisePropertyChanged(); } }
        /// <summary>
        /// Starts at 0, the same value as DefaultAutoCommitIntervalMB.
        /// </summary>
        private int _autoCommitIntervalMB;
        public int AutoCommitIntervalMB { get { return _autoCommitIntervalMB; } set { if (value == _autoCommitIntervalMB) return; _autoCommitIntervalMB = value; RaisePropertyChanged(); } }
        private bool _createAccentSensitive;
        public bool CreateAccentSensitive { get { return _createAccentSensitive; } set { if (value == _createAccentSensitive) return; _createAccentSensitive = value; RaisePropertyChanged(); } }
        private bool _createCaseSensitive;
        public bool CreateCaseSensitive { get { return _createCaseSensitive; } set { if (value == _createCaseSensitive) return; _createCaseSensitive = value; RaisePropertyChanged(); } }
        private int _maxMemToUseMB;
        public int MaxMemToUseMB { get { return _maxMemToUseMB; } set { if (value == _maxMemToUseMB) return; _maxMemToUseMB = value; RaisePropertyChanged(); } }
        private List<string> _storedFields = new List<string> { "*" };
        public List<string> StoredFields { get { return _storedFields; } set { _storedFields = value; RaisePropertyChanged(); } }
        private int _maxWordLength = 64;
        public int MaxWordLength { get { return _maxWordLength; } set { if (value == _maxWordLength) return; _maxWordLength = value; RaisePropertyChanged(); } }
        private int _MaxWordsToRetrieve = 64;
        /// <summary>
        /// The getter clamps the stored value into 16..512 and writes the clamped number back into
        /// the field without raising PropertyChanged. Example: assigning 1000 stores 1000 and
        /// raises the event; the next read returns 512 and leaves 512 in the field. Assigning 8
        /// reads back as 16. Because the setter compares with the field, assigning 1000 again after
        /// such a read counts as a change.
        /// </summary>
        public int MaxWordsToRetrieve { get { if (_MaxWordsToRetrieve > 512) _MaxWordsToRetrieve = 512; else if (_MaxWordsToRetrieve < 16) _MaxWordsToRetrieve = 16; return _MaxWordsToRetrieve; } set { if (_MaxWordsToRetrieve != value) { _MaxWordsToRetrieve = value; RaisePropertyChanged(); } } }
        private bool _lockCaseSettings = true;
        public bool LockCaseSettings { get { return _lockCaseSettings; } set { if (value == _lockCaseSettings) return; _lockCaseSettings = value; RaisePropertyChanged(); } }
        private bool _stemmingSearch;
        public bool StemmingSearch { get { return _stemmingSearch; } set { if (value == _stemmingSearch) return; _stemmingSearch = value; RaisePropertyChanged(); } }
        private bool _phonicSearch;
        public bool PhonicSearch { get { return _phonicSearch; } set { if (value == _phonicSearch) return; _phonicSearch = value; RaisePropertyChanged(); } }
        private bool _fuzzySearch;
        public bool FuzzySearch { get { return _fuzzySearch; } set { if (value == _fuzzySearch) return; _fuzzySearch = value; RaisePropertyChanged(); } }
        private int _fuzzySearchValue = 1;
        public int FuzzySearchValue { get { return _fuzzySearchValue; } set { if (value == _fuzzySearchValue) return; _fuzzySearchValue = value; RaisePropertyChanged(); } }
        private bool _boolean = true;
        public bool Boolean { get { return _boolean; } set { if (value == _boolean) return; _boolean = value; RaisePropertyChanged(); } }
        private bool _allWords;
        public bool AllWords { get { return _allWords; } set { if (value == _allWords) return; _allWords = value; RaisePropertyChanged(); } }
        private bool _anyWords;
        public bool AnyWords { get { return _anyWords; } set { if (value == _anyWords) return; _anyWords = value; RaisePropertyChanged(); } }
        private bool _regExp;
        public bool RegExp { get { return _regExp; } set { if (value == _regExp) return; _regExp = value; RaisePropertyChanged(); } }
        private int _maxValuesToReturnForField = 5000;
        public int MaxValuesToReturnForField { get { return _maxValuesToReturnForField; } set { if (value == _maxValuesToReturnForField) return; _maxValuesToReturnForField = value; RaisePropertyChanged(); } }
        private int _maxSearchResultCacheSize = 10;
        public int MaxSearchResultCacheSize { get { return _maxSearchResultCacheSize; } set { if (value == _maxSearchResultCacheSize) return; _maxSearchResultCacheSize = value; RaisePropertyChanged(); } }
        private bool _displayReportLogo = false;
        public bool DisplayReportLogo { get { return _displayReportLogo; } set { if (value == _displayReportLogo) return; _displayReportLogo = value; RaisePropertyChanged(); } }
        private FileSizeUnitsForReporting _fileTypeSummarySizeFormatOption = FileSizeUnitsForReporting.Gigabytes;
        public FileSizeUnitsForReporting FileTypeSummarySizeFormatOption { get { return _fileTypeSummarySizeFormatOption; } set { if (value == _fileTypeSummarySizeFormatOption) return; _fileTypeSummarySizeFormatOption = value; RaisePropertyChanged(); } }
        private FileSizeUnitsForReporting _top25FileTypesSizeFormatOption = FileSizeUnitsForReporting.Gigabytes;
        public FileSizeUnitsForReporting Top25FileTypesSizeFormatOption { get { return _top25FileTypesSizeFormatOption; } set { if (value == _top25FileTypesSizeFormatOption) return; _top25FileTypesSizeFormatOption = value; RaisePropertyChanged(); } }
        private DateTime _documentTimelineStartDate = new DateTime(1900, 1, 1);
        /// <summary>
        /// The no-change test uses the EqualsInSeconds extension instead of ==, so a value that
        /// extension treats as equal raises nothing and is not saved, even if its ticks differ.
        /// </summary>
        public DateTime DocumentTimelineStartDate { get { return _documentTimelineStartDate; } set { if (value.EqualsInSeconds(this._documentTimelineStartDate)) return; _documentTimelineStartDate = value; RaisePropertyChanged(); } }
        /// <summary>
        /// Defaults to DateTime.MaxValue, leaving the timeline range open at the top. Changes are
        /// detected the same way as for the start date.
        /// </summary>
        private DateTime _documentTimelineEndDate = DateTime.MaxValue;
        public DateTime DocumentTimelineEndDate { get { return _documentTimelineEndDate; } set { if (value.EqualsInSeconds(this._documentTimelineEndDate)) return; _documentTimelineEndDate = value; RaisePropertyChanged(); } }
        private int _fullTextReportSortField = 0;
        public int FullTextReportSortField { get { return _fullTextReportSortField; } set { if (value == _fullTextReportSortField) return; _fullTextReportSortField = value; RaisePropertyChanged(); } }
        private int _fullTextReportSortOrder = 0;
        public int FullTextReportSortOrder { get { return _fullTextReportSortOrder; } set { if (value == _fullTextReportSortOrder) return; _fullTextReportSortOrder = value; RaisePropertyChanged(); } }
        private bool _fullTextReportIncludeItemsWithZeroResults = true;
        public bool FullTextReportIncludeItemsWithZeroResults { get { return _fullTextReportIncludeItemsWithZeroResults; } set { if (value == _fullTextReportIncludeItemsWithZeroResults) return; _fullTextReportIncludeItemsWithZeroResults = value; RaisePropertyChanged(); } }
        private bool _fullTextReportShowTermSection = true;
        public bool FullTextReportShowTermSection { get { return _fullTextReportShowTermSection; } set { if (value == _fullTextReportShowTermSection) return; _fullTextReportShowTermSection = value; RaisePropertyChanged(); } }
        private bool _fullTextReportShowCustodianSection = true;
        public bool FullTextReportShowCustodianSection { get { return _fullTextReportShowCustodianSection; } set { if (value == _fullTextReportShowCustodianSection) return; _fullTextReportShowCustodianSection = value; RaisePropertyChanged(); } }
        private bool _fullTextReportShowCustodianPerTermSection = true;
        public bool FullTextReportShowCustodianPerTermSection { get { return _fullTextReportShowCustodianPerTermSection; } set { if (value == _fullTextReportShowCustodianPerTermSection) return; _fullTextReportShowCustodianPerTermSection = value; RaisePropertyChanged(); } }
        private FileSizeUnitsForReporting _fullTextReportSizeFormatOption = FileSizeUnitsForReporting.Gigabytes;
        public FileSizeUnitsForReporting FullTextReportSizeFormatOption { get { return _fullTextReportSizeFormatOption; } set { if (value == _fullTextReportSizeFormatOption) return; _fullTextReportSizeFormatOption = value; RaisePropertyChanged(); } }
        private FileSizeUnitsForReporting _exportReportSizeFormatOption = FileSizeUnitsForReporting.Gigabytes;
        public FileSizeUnitsForReporting ExportReportSizeFormatOption { get { return _exportReportSizeFormatOption; } set { if (value == _exportReportSizeFormatOption) return; _exportReportSizeFormatOption = value; RaisePropertyChanged(); } }
        private bool _filterSummaryShowSummarySection = true;
        public bool FilterSummaryShowSummarySection { get { return _filterSummaryShowSummarySection; } set { if (value == _filterSummaryShowSummarySection) return; _filterSummaryShowSummarySection = value; RaisePropertyChanged(); } }
        private bool _filterSummaryShowFileHashFilterSection = true;
        public bool FilterSummaryShowFileHashFilterSection { get { return _filterSummaryShowFileHashFilterSection; } set { if (value == _filterSummaryShowFileHashFilterSection) return; _filterSummaryShowFileHashFilterSection = value; RaisePropertyChanged(); } }
        private bool _filterSummaryShowDataRangeFilterSection = true;
        public bool FilterSummaryShowDataRangeFilterSection { get { return _filterSummaryShowDataRangeFilterSection; } set { if (value == _filterSummaryShowDataRangeFilterSection) return; _filterSummaryShowDataRangeFilterSection = value; RaisePropertyChanged(); } }
        private bool _filterSummaryShowFileTypeFilterSection = true;
        public bool FilterSummaryShowFileTypeFilterSection { get { return _filterSummaryShowFileTypeFilterSection; } set { if (value == _filterSummaryShowFileTypeFilterSection) return; _filterSummaryShowFileTypeFilterSection = value; RaisePropertyChanged(); } }
        private bool _filterSummaryShowSenderDomainFilterSection = true;
        public bool FilterSummaryShowSenderDomainFilterSection { get { return _filterSummaryShowSenderDomainFilterSection; } set { if (value == _filterSummaryShowSenderDomainFilterSection) return; _filterSummaryShowSenderDomainFilterSection = value; RaisePropertyChanged(); } }
        private bool _filterSummaryShowLanguageFilterSection = true;
        public bool FilterSummaryShowLanguageFilterSection { get { return _filterSummaryShowLanguageFilterSection; } set { if (value == _filterSummaryShowLanguageFilterSection) return; _filterSummaryShowLanguageFilterSection = value; RaisePropertyChanged(); } }
        private FileSizeUnitsForReporting _filterReportSizeFormatOption = FileSizeUnitsForReporting.Gigabytes;
        public FileSizeUnitsForReporting FilterReportSizeFormatOption { get { return _filterReportSizeFormatOption; } set { if (value == _filterReportSizeFormatOption) return; _filterReportSizeFormatOption = value; RaisePropertyChanged(); } }
        private int _extractedFileRetentionDays = 30;
        public int ExtractedFileRetentionDays { get { return _extractedFileRetentionDays; } set { if (value == _extractedFileRetentionDays) return; _extractedFileRetentionDays = value; RaisePropertyChanged(); } }
        private int _cacheFileTimeout = 180;
        public int CacheFileTimeout { get { return _cacheFileTimeout; } set { if (value == _cacheFileTimeout) return; _cacheFileTimeout = value; RaisePropertyChanged(); } }
        private int _cacheLoadBufferMb = 10;
        public int CacheLoadBufferMb { get { return _cacheLoadBufferMb; } set { if (value == _cacheLoadBufferMb) return; _cacheLoadBufferMb = value; RaisePropertyChanged(); } }
        private bool _importReportShowSummarySection = true;
        public bool ImportReportShowSummarySection { get { return _importReportShowSummarySection; } set { if (value == _importReportShowSummarySection) return; _importReportShowSummarySection = value; RaisePropertyChanged(); } }
        private bool _importReportShowSessionSection = true;
        public bool ImportReportShowSessionSection { get { return _importReportShowSessionSection; } set { if (value == _importReportShowSessionSection) return; _importReportShowSessionSection = value; RaisePropertyChanged(); } }
        private bool _importReportFilterBySession = false;
        public bool ImportReportFilterBySession { get { return _importReportFilterBySession; } set { if (value == _importReportFilterBySession) return; _importReportFilterBySession = value; RaisePropertyChanged(); } }
        private bool _importReportIncludeSessionFileTypeSummary = true;
        public bool ImportReportIncludeSessionFileTypeSummary { get { return _importReportIncludeSessionFileTypeSummary; } set { if (value == _importReportIncludeSessionFileTypeSummary) return; _importReportIncludeSessionFileTypeSummary = value; RaisePropertyChanged(); } }
        private bool _importReportIncludeSessionCustodianSummary = true;
        public bool ImportReportIncludeSessionCustodianSummary { get { return _importReportIncludeSessionCustodianSummary; } set { if (value == _importReportIncludeSessionCustodianSummary) return; _importReportIncludeSessionCustodianSummary = value; RaisePropertyChanged(); } }
        private bool _importReportShowCustodianSection = true;
        public bool ImportReportShowCustodianSection { get { return _importReportShowCustodianSection; } set { if (value == _importReportShowCustodianSection) return; _importReportShowCustodianSection = value; RaisePropertyChanged(); } }
        private bool _importReportFilterByCustodian = false;
        public bool ImportReportFilterByCustodian { get { return _importReportFilterByCustodian; } set { if (value == _importReportFilterByCustodian) return; _importReportFilterByCustodian = value; RaisePropertyChanged(); } }
        private bool _importReportIncludeCustodianFileTypeSummary = true;
        public bool ImportReportIncludeCustodianFileTypeSummary { get { return _importReportIncludeCustodianFileTypeSummary; } set { if (value == _importReportIncludeCustodianFileTypeSummary) return; _importReportIncludeCustodianFileTypeSummary = value; RaisePropertyChanged(); } }
        private FileSizeUnitsForReporting _importReportSizeFormatOption = FileSizeUnitsForReporting.Gigabytes;
        public FileSizeUnitsForReporting ImportReportSizeFormatOption { get { return _importReportSizeFormatOption; } set { if (value == _importReportSizeFormatOption) return; _importReportSizeFormatOption = value; RaisePropertyChanged(); } }
        private int _nearDupeMaxDocumentsPerBatch = 250;
        public int NearDupeMaxDocumentsPerBatch { get { return _nearDupeMaxDocumentsPerBatch; } set { if (value == _nearDupeMaxDocumentsPerBatch) return; _nearDupeMaxDocumentsPerBatch = value; RaisePropertyChanged(); } }
        /// <summary>
        /// Nothing here ties the two values together: changing NearDupeMaxDocumentsPerBatch leaves
        /// this one unchanged. Keeping the 2:1 ratio, 250 to 500 by default, is up to whoever sets
        /// them.
        /// </summary>
        private int _nearDupeMaxDocumentsPerBatch64 = 500; // should be the double of NearDupeMaxDocumentsPerBatch;
        public int NearDupeMaxDocumentsPerBatch64 { get { return _nearDupeMaxDocumentsPerBatch64; } set { if (value == _nearDupeMaxDocumentsPerBatch64) return; _nearDupeMaxDocumentsPerBatch64 = value; RaisePropertyChanged(); } }
        private int _nearDupeHeadRoomFactor = 4;
        public int NearDupeHeadRoomFactor { get { return _nearDupeHeadRoomFactor; } set { if (value == _nearDupeHeadRoomFactor) return; _nearDupeHeadRoomFactor = value; RaisePropertyChanged(); } }

        #endregion Configuration Properties

        #region Utility Methods

        /// <summary>
        /// Returns a disconnected copy holding every setting in the list. Connected, the case and
        /// the repository are not carried over, so changes on the copy are never saved.
        /// </summary>
        public CaseProperties Clone()
        {
            // The parameterless constructor still runs InitializeDtConfigDefaults, but the loop
            // below overwrites those path choices with the source's values.
            CaseProperties newCopy = new CaseProperties();

            // The copy is disconnected, so these SetValue calls raise events nobody handles. List
            // settings are copied by reference: the copy and the original share the same
            // Passwords, StoredFields and OCR lists, so editing one of these lists in place
            // affects both.
            foreach (PropertyInfo p in SettingProperties)
            {
                // Values pass through the public getters and setters, so resolved forms are what
                // get copied. Path settings arrive as full paths, PrivateDir as the temp path when
                // blank, MaxWordsToRetrieve already clamped, and CacheArchiveFiles and
                // CacheMailStores ORed with InventoryContainers.
                var val = p.GetValue(this, null);
                p.SetValue(newCopy, val, null);
            }

            return newCopy;
        }

        /// <summary>
        /// Copies every setting from source onto this instance through the public setters. On a
        /// connected instance, each setting whose value actually differs raises PropertyChanged and
        /// is saved at once, one repository write per changed property; equal values cause no
        /// write. Because list setters always raise, every list setting is saved on each Put and
        /// afterwards shares its list with source.
        /// </summary>
        public void Put(CaseProperties source)
        {
            var overrideProps = new List<string>();

            foreach (var p in SettingProperties)
            {
                object val = p.GetValue(source, null);
                object currentVal = p.GetValue(this, null);

                p.SetValue(this, val, null);
            }
        }

        /// <summary>
        /// Bridges change notification to persistence. The constructor attaches it only on
        /// connected instances, and only after the initial load.
        /// </summary>
        private void CaseProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SaveProperty(e.PropertyName);
        }

        #endregion

        #region Get/Set Case Settings

        /// <summary>
        /// Loads every stored row for the case and applies the rows in the order the repository
        /// returns them.
        /// </summary>
        private void ReadProperties()
        {
            var caseProperties = this.PropertiesRepo.GetAllProperties();
            this.ReadProperties(caseProperties);
        }

        /// <summary>
        /// Matches each stored row to a setting property by exact, case-sensitive name and skips
        /// rows that match no setting. SettingsHelper.CastStoredPropertyValue converts the stored
        /// value to the property's type; when it returns null, the current value stays. Values go
        /// through the public setters, so the getter and setter rules above apply to loaded data
        /// too.
        /// </summary>
        private void ReadProperties(IEnumerable<CaseProperty> caseProperties)
        {
            foreach (CaseProperty prop in caseProperties)
            {
                // The lookup walks the settings list once per stored row.
                PropertyInfo p = SettingProperties.FirstOrDefault(t => t.Name == prop.Name);
                if (p == null)
                    continue;

                var castVal = SettingsHelper.CastStoredPropertyValue(prop.Value, p.PropertyType);
                if (castVal != null)
                    p.SetValue(this, castVal, null);
            }
        }

        /// <summary>
        /// Reloads all stored values on a connected instance and does nothing on a disconnected
        /// one. The save handler is attached by then, so each loaded value that differs from the
        /// in-memory one raises PropertyChanged and is written back to the repository through
        /// SaveProperty.
        /// </summary>
        public void Refresh()
        {
            if (!this.Connected)
                return;

            this.ReadProperties();
        }

        /// <summary>
        /// Reloads only the named settings. Unlike Refresh(), it does not check Connected, so it
        /// needs a repository even on an instance built without a case. Null rows from the
        /// repository are dropped before loading, and as with the full refresh, changed values are
        /// written back through the save handler.
        /// </summary>
        public void Refresh(IEnumerable<string> propertyNames)
        {
            var rows = this.PropertiesRepo.GetProperties(propertyNames);
            this.ReadProperties(rows.Where(x => x != null));
        }

        /// <summary>
        /// Writes one setting to the repository under its property name. Names not in the settings
        /// list, such as Browsable-marked properties, are ignored. The stored value is whatever
        /// SettingsHelper.GetPropertyInfoValue produces for that property.
        /// </summary>
        private void SaveProperty(string propertyName)
        {
            PropertyInfo p = SettingProperties.FirstOrDefault(pp => pp.Name == propertyName);
            if (p == null)
                return;

            var val = SettingsHelper.GetPropertyInfoValue(this, p);
            this.PropertiesRepo.SetPropertyValue(propertyName, val);
        }

        /// <summary>
        /// Returns a new list with one name/value pair per setting, built from the current
        /// in-memory values. It never touches PropertiesRepo, so it also works on disconnected
        /// instances.
        /// </summary>
        public ICollection<CaseProperty> GetCaseProperties()
        {
            var propertyList = CaseProperties.SettingProperties.Select(x => new CaseProperty
            {
                Name = x.Name,
                Value = SettingsHelper.GetPropertyInfoValue(this, x)
            }).ToList();

            return propertyList;
        }

        /// <summary>
        /// Picks the first entry in DpsOcrServer.AvailableConfigurations whose EngineId equals
        /// OcrEngineId and sets options on it from this case. An entry for the selected engine must
        /// be present before calling.
        /// </summary>
        public EdaOcrConfiguration GetEdaOcrConfiguration()
        {
            var eOcrConfig = DpsOcrServer.AvailableConfigurations.FirstOrDefault(s => s.EngineId == OcrEngineId);

            // Only deskew, rotation, language, page layout and page quality are applied. The other
            // Ocr* settings, such as OcrDespeckle and OcrSkipEncryptedFiles, are not set by this
            // method.
            eOcrConfig.AutoDeskew = OcrAutoDeskew;
            eOcrConfig.AutoRotate = OcrAutoRotate;
            eOcrConfig.Language = OcrLanguage;
            eOcrConfig.PageLayout = OcrPageLayout;
            eOcrConfig.PageQuality = OcrPageQuality;

            return eOcrConfig;
        }
        #endregion  // Get/Set Case Settings

        #region INPC

        /// <summary>
        /// Raised by setters on effective change, and by the list and two OCR setters on every
        /// assignment. On connected instances the constructor attaches
        /// CaseProperties_PropertyChanged here, and other code may subscribe as well.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's property name, which is
        /// the name SaveProperty looks up in the settings list. A call from any other method would
        /// pass that method's name, which matches no setting and is ignored. With no subscribers,
        /// the null-conditional call does nothing.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Generic form of the setter pattern. object.Equals compares the two values, boxing value
        /// types, and the method returns true only when the field was changed and the event raised.
        /// </summary>
        private bool SetProperty<T>(ref T prop, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (object.Equals(prop, newValue))
            {
                return false;
            }
            prop = newValue;
            RaisePropertyChanged(propertyName);
            return true;
        }

        #endregion INPC

        /// <summary>
        /// Produces an XML string with a CaseProperties root and one child element per setting, in
        /// the order of the settings list. Each element is named after its property, holds
        /// SettingsHelper.GetPropertyInfoValue's result as text, and sits on its own line indented
        /// three spaces. It reads only in-memory values, never the repository.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<CaseProperties>");
            foreach (PropertyInfo p in SettingProperties)
            {
                sb.AppendLine($"   <{p.Name}>{SettingsHelper.GetPropertyInfoValue(this, p)}</{p.Name}>");
            }
            sb.AppendLine("</CaseProperties>");

            return sb.ToString();
        }
    }
}
