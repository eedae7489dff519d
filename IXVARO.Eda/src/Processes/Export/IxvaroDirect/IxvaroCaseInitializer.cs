/*
 * Prepares a case for a document export. It opens the case with its file type database and picks
 * or creates the session the export is recorded under. It also makes sure the needed fields, tags
 * and dedup property exist, and registers the export's custodians up front. The instance methods
 * are driven by an IxvaroDocumentWriterConfig and delegate to the injected session, field,
 * property and tag managers; OpenIxvaroCase is static.
 */
using System;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.EdSessions;
using Log = VELMELIA.Logging.Log;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroCaseInitializer : IIxvaroCaseInitializer
    {
        private readonly IIxvaroCaseSessionManager _ixvaroCaseSessionManager;
        private readonly IIxvaroCaseFieldManager _ixvaroFieldManager;
        private readonly IIxvaroCasePropsManager _ixvaroPropsManager;
        private readonly IIxvaroCaseTagManager _ixvaroTagManager;
        /// <summary>
        /// Value that InitializeFields writes to the ExternalDedupRebuild property when dedup is
        /// enabled; the stored value is compared with it as a string.
        /// </summary>
        private const string EdaDedup = "8";
        private const string ExternalDedupRebuild = "ExternalDedupRebuild";

        public IxvaroCaseInitializer(
            IIxvaroCaseSessionManager ixvaroCaseSessionManager,
            IIxvaroCaseFieldManager ixvaroFieldManager,
            IIxvaroCasePropsManager ixvaroPropsManager,
            IIxvaroCaseTagManager ixvaroTagManager
        )
        {
            _ixvaroCaseSessionManager = ixvaroCaseSessionManager;
            _ixvaroFieldManager = ixvaroFieldManager;
            _ixvaroPropsManager = ixvaroPropsManager;
            _ixvaroTagManager = ixvaroTagManager;
        }

        /// <summary>
        /// Problems opening the file type database do not stop the open: they are logged as
        /// warnings and the case is still returned, wrapped in IxvaroCaseImpl. The database string
        /// is passed through RemovePassword before each log line.
        /// </summary>
        public static IIxvaroCase OpenIxvaroCase(string ixvaroPath, string ftmDb) 
        {
            Log.Info("Opening IXVARO Case at " + ixvaroPath);

            var ixvaroIntegration = new IxvaroIntegration();
            var caseManager = ixvaroIntegration.CaseManager;
            var ixvaroCase = caseManager.Open(ixvaroPath, ftmDb);
            Log.Info("IXVARO Case opened");

            if (ixvaroCase.FileTypeManager.IsWorking)
            {
                Log.Info($"Using IXVARO File Type Database at [{ixvaroCase.FileTypeManager.FileTypeDatabase.RemovePassword()}]");
            }
            else
            {
                Log.Warning($"Unable to open IXVARO File Type Database at [{ixvaroCase.FileTypeManager.FileTypeDatabase.RemovePassword()}]",
                    ixvaroCase.FileTypeManager.FileTypeDatabase.RemovePassword());
                Log.Warning("   ... File type management initialization returned: " + ixvaroCase.FileTypeManager.Error.Message);
                Log.Warning("   ... SourceApp values will not be populated in IXVARO.");
            }

            return new IxvaroCaseImpl(ixvaroCase);
        }

        /// <summary>
        /// Six field names that InitializeFields ensures under the Office Properties group on every
        /// call.
        /// </summary>
        internal static readonly string[] ExtendedFields = {"HasComments", "HasTrackChanges", "HasHiddenRowCol", 
            "HasHiddenSheet", "HiddenSlides", "SpeakerNotes"};
        
        /// <summary>
        /// A positive IxvaroSessionId reuses that session; otherwise a new session is created with its
        /// logs under CaseHomeDir\$EDA\$Logs.
        /// </summary>
        public EdSession GetOrCreateSession(IxvaroDocumentWriterConfig config)
        {
            if (config.IxvaroSessionId > 0)
            {
                return _ixvaroCaseSessionManager.GetSession(config.IxvaroSessionId);
            }

            string caseName;
            var caseHomeDir = Path.Combine(config.CaseHomeDir, "$EDA", "$Logs");
            var ixvaroSource = config.IsEdaProcessing ? "EDA" : "Turbo Import";

            // Example with run count 7 on case CaseA: non-EDA gives "Session 0007 on CaseA", while
            // EDA with export Prod1 gives "Prod1 on CaseA (7)".
            if (!config.IsEdaProcessing)
            {
                caseName = $"Session {config.ExportRunCount:D4} on {config.CaseName}";
            }
            else
            {
                caseName = $"{config.ExportName} on {config.CaseName} ({config.ExportRunCount})";
            }

            return _ixvaroCaseSessionManager.CreateSession(
                caseName, caseHomeDir, config.CaseName, config.CaseGuid, ixvaroSource, config.WorkStation);
        }

        /// <summary>
        /// Extended fields are always ensured; custom fields and tags only when the config has any.
        /// The dedup property is written only when its stored value differs, so repeated runs leave
        /// it untouched.
        /// </summary>
        public void InitializeFields(IxvaroDocumentWriterConfig config)
        {
            //extended fields
            _ixvaroFieldManager.EnsureExtendedFieldsExist(ExtendedFields, "Office Properties");

            if (config.CustomFields.Any()) //custom fields
            {
                _ixvaroFieldManager.EnsureCustomFieldsExist(config.CustomFields, "Custom Metadata");
            }

            if (config.Tags.Any()) //tags
            {
                _ixvaroTagManager.EnsureTagFieldsExist(config.Tags);
            }

            if (config.IsDupEnabled && _ixvaroPropsManager.GetPropertyValue(ExternalDedupRebuild) != EdaDedup) 
            {
                _ixvaroPropsManager.UpsertProperty(ExternalDedupRebuild, EdaDedup);
            }
        }

        /// <summary>
        /// Each name goes through GetIxvaroCustodianName, which creates any missing custodian; the
        /// returned names are discarded. A name repeated in the input is found in that manager's
        /// cache after its first pass.
        /// </summary>
        public void InitializeLookupValues(IIxvaroCase ixvaroCase, System.Collections.Generic.IEnumerable<string> custodianNamesInExport)
        {
            var ixvaroCustodianManager = new IxvaroCustodianManager(ixvaroCase);
            foreach (var custodianName in custodianNamesInExport)
            {
                ixvaroCustodianManager.GetIxvaroCustodianName(custodianName);
            }
        }
    }
}
