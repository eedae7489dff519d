/*
 * Converts an EDLoader case into a TurboImport case. ConvertEDLoaderCaseToTurboImport first
 * requires an unconverted case with empty inventory and custodian tables. It then migrates the
 * case if needed, prepares the conversion through TurboImportRoot and reads the EDLoader ini from
 * the case directory. Next it updates the case listing in the environment database and a tblDoc
 * flag in the case database, and copies the IXVARO custodians across. TransferEDLSettings maps the
 * ini values onto case properties, filters and the active export's config, using small helpers for
 * filters, date ranges, time zone and passwords.
 */
using EdaIntegrationContract;
using EdaIntegrationContract.EDLConversion;
using VELMELIA.Logging;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.EdaCommon;
using IXVARO.EdaData.Exports;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using Ixvaro.EdaIntegration.Case;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvaro.EdaIntegration.EDLConversion
{
	public class EDLConversionManager : IEDLConversionManager
    {
        ApiEnvironment _apiEnvironment;
        IEdaCase EdaCase;
        Case.Case ApiCase;

        /// <summary>
        /// EdaCase is read from apiCase, so both fields refer to the same case for the manager's
        /// lifetime.
        /// </summary>
        internal EDLConversionManager(ApiEnvironment env, Ixvaro.EdaIntegration.Case.Case apiCase)
        {
            _apiEnvironment = env;
            ApiCase = apiCase;
            EdaCase = apiCase.EdaCase;
        }

        /// <summary>
        /// Each failed check or step throws EdaApiException. Earlier steps such as the migration,
        /// the listing change or custodians already inserted are not reversed here.
        /// </summary>
        public void ConvertEDLoaderCaseToTurboImport()
        {
            // This flag is only set at the very end, so it blocks a second run only after a
            // complete one. A run that fails after inserting custodians is instead stopped by the
            // custodian check on a retry.
            if (EdaCase.Properties.EDLCompatibilityEnabled)
            {
                throw new EdaApiException("EDLCompatibilityEnabled case property already set for this case");
            }

            // Conversion fills these tables itself, so both must start empty.
            if (EdaCase.InventoryItemModel.GetCountOfInventoryItems() > 0)
            {
                throw new EdaApiException("InventoryItems table must be empty for conversion");
            }

            if (EdaCase.CustodianModel.GetCountOfCustodians() > 0)
            {
                throw new EdaApiException("TI Custodians table must be empty for conversion");
            }

            var managementModel = _apiEnvironment.EdaEnvironment.Management;
            // Migration runs before any conversion step writes to the case database.
            if (managementModel.CaseRequiresMigrations(EdaCase.Connector, EdaCase.HomeDir))
            {
                managementModel.MigrateCase(EdaCase.Connector, EdaCase.HomeDir);
            }

            var ti = new TurboImportRoot(_apiEnvironment);
            ti.PrepareEDLCaseConversion(ApiCase);

            var ixvaroCaseDir = EdaCase.Properties.IxvaroCaseDir;
            // The path starts as an empty string so the error message below still has a value if
            // Path.Combine itself throws.
            var iniPath = "";
            IEDLSettings currentSettings = null;
            try
            {
                iniPath = System.IO.Path.Combine(ixvaroCaseDir, IXVARONames.EDLoaderCaseConfigIniFilename);
                currentSettings = EDLSettings.Create(iniPath);
            }
            catch (Exception ex)
            {
                throw new EdaApiException($"Error reading EDLoader ini file {iniPath}", ex);
            }

            // The listing is changed through the environment-level connection, while the tblDoc
            // flag and custodian list below go through the case's own connector.
            var masterEDLRepoLDB = new EDLCompatibilityRepository(_apiEnvironment.EdaEnvironment.UnderlyingDbConn, true);
            try
            {
                masterEDLRepoLDB.ChangeIxvaroCaseListingToTI(EdaCase.Properties.Name);
            }
            catch (Exception ex)
            {
                throw new EdaApiException("Error updating IXVARO case listing", ex);
            }

            var currentEDLRepoDB = new EDLCompatibilityRepository(EdaCase.Connector, false);
            try
            {
                currentEDLRepoDB.UpdateTblDocConvFlag();
            }
            catch (Exception ex)
            {
                throw new EdaApiException("Error updating IXVARO tblDoc conversion flag", ex);
            }
            var ixvaroCustodians = currentEDLRepoDB.GetIXVAROCustodians();

            // Custodian ids are assigned 1, 2, 3 … in the order the IXVARO custodians are returned;
            // the empty-table check above keeps these ids from colliding.
            int index = 0;
            foreach (var cust in ixvaroCustodians)
            {
                EdaCase.CustodianModel.InsertCustodianWithId(cust.Item1, ++index, cust.Item2, cust.Item3, "EDL Conversion");
            }

            // The settings are transferred before the final property writes, and those writes come
            // after every step that can throw.
            TransferEDLSettings(currentSettings);

            EdaCase.Properties.EDLCompatibilityEnabled = true;
            EdaCase.Properties.DeduplicationMethod = EdaCase.Properties.EDLCompatibilityDedupMethod;
            EdaCase.Properties.DuplicatePrioritizationEnabled = false;
            EdaCase.Properties.ExceptionsForConditionalAnalysis = false;
            EdaCase.Properties.IndexingEnabled = false;
            EdaCase.Properties.ProcessingSessionsEnabled = true;
            EdaCase.Properties.ProcessingType = IXVARO.Eda.ProcessingType.TurboImport;
            EdaCase.Properties.TurboImportIntoIXVARO = true;
        }

        /// <summary>
        /// Most ini values count as on only when they equal 1, so 0, missing-as-zero or any other
        /// number turns the matching property off. The exceptions are noted at their lines.
        /// </summary>
        void TransferEDLSettings(IEDLSettings settings)
        {
            // Only the 4096 bit of EmailHashFields is tested, and other bits are ignored. For
            // example, 4097 gives true and 1 gives false.
            EdaCase.Properties.EDLCompatibilityAttachmentHashes = (settings.EmailHashFields & 4096) == 4096;
            // Only ActiveHash 2 and Scope 1 select these modes; any other value gives false.
            EdaCase.Properties.EDLCompatibilityIsSHA1Hash = settings.ActiveHash == 2;
            EdaCase.Properties.EDLCompatibilityIsCustodianLevel = settings.Scope == 1;
            EdaCase.Properties.DeduplicationEnabled = settings.DedupEnabled == 1;
            EdaCase.Properties.EDLCompatibilityIsPreserveX400 = settings.PreserveX400Addresses == 1;
            EdaCase.Properties.EDLCompatibilityIsX400Legacy = settings.LegacyX400Mode == 1;
            EdaCase.Properties.ExpandCompoundDocuments = settings.OleCompoundDocExtractionMode == 1;
            // An empty path skips the import and leaves the case passwords as they are.
            if (!string.IsNullOrEmpty(settings.GeneralPasswordFile)) ImportPasswords(settings.GeneralPasswordFile);
            EdaCase.Properties.LanguageRecognitionEnabled = settings.TextxLangID == 1;
            if (!string.IsNullOrEmpty(settings.GeneralTimeZone)) SetTimeZone(settings.GeneralTimeZone);
            EdaCase.Properties.NistIdentificationEnabled = settings.NistEnabled == 1;
            EdaCase.Properties.FileTypeFilteringEnabled = settings.FileFilterEnabled == 1;
            // ANDOR 0 adds one closed range from both dates, ANDOR 1 adds two open filters, and
            // any other value uses only the first date. The Text values choose each bound's before
            // or after mode. A parse failure skips the filters silently.
            try
            {
                if (settings.AdvEmailEnableDateRangeCriteria == 1)
                {
                    // Both dates are parsed before any filter is added, so a bad second date adds
                    // nothing. .Date drops the time of day.
                    var date1 = DateTime.Parse(settings.AdvEmailDateRangeCriteriaValue1).Date;
                    if (settings.AdvEmailDateRangeCriteriaANDOR == 0 || settings.AdvEmailDateRangeCriteriaANDOR == 1)
                    {
                        var date2 = DateTime.Parse(settings.AdvEmailDateRangeCriteriaValue2).Date;
                        if (settings.AdvEmailDateRangeCriteriaANDOR == 0)
                        {
                            AddClosedDateFilter(date1, date2, settings.AdvEmailDateRangeCriteriaText1, settings.AdvEmailDateRangeCriteriaText2);
                        }
                        else
                        {
                            AddOpenDateFilter(date1, settings.AdvEmailDateRangeCriteriaText1);
                            AddOpenDateFilter(date2, settings.AdvEmailDateRangeCriteriaText2);
                        }
                    }
                    else
                    {
                        AddOpenDateFilter(date1, settings.AdvEmailDateRangeCriteriaText1);
                    }
                }
            }
            catch (Exception ) { /* best effort attempt to save date range filters */ }

            // The config is edited as a whole and then written back to the export before the
            // export is passed to ExportModel.UpdateConfig.
            var exp = EdaCase.ExportModel.GetActiveExport();
            var config = exp.GetExportConfig();
            // EmailMSGFormatEx values not listed here, such as 1, leave the existing MessageFormat
            // unchanged.
            if (settings.EmailMSGFormatEx == 0) config.MessageFormat = MessageFormats.MsgWithFallback;
            else if (settings.EmailMSGFormatEx == 2) config.MessageFormat = MessageFormats.Msg;
            else if (settings.EmailMSGFormatEx == 3) config.MessageFormat = MessageFormats.NativeOrMsg;
            else if (settings.EmailMSGFormatEx == 4) config.MessageFormat = MessageFormats.Native;
            // An empty DocidValue keeps the export's current numbering seed.
            if (!string.IsNullOrEmpty(settings.DocidValue)) config.NumberingSeed = settings.DocidValue;
            config.UseNestedFilenames = settings.ArchiveNestFilenames == 1;
            // Only PathUseSourceName 0 clears the export set ordering, to an empty array; other
            // values keep it.
            if (settings.PathUseSourceName == 0) config.ExportSetOrderBys = new ExportConfig.ExportSetOrderBy[0] { };
            // Only 1 gives oldest-to-newest; every other value gives newest-to-oldest.
            config.EmailSortOrder = settings.EmailSortDirection == 1 ? ExportConfig.EmailItemOrderBy.SentOnOldestToNewest
                : ExportConfig.EmailItemOrderBy.SentOnNewestToOldest;
            exp.SetExportConfig(config);
            EdaCase.ExportModel.UpdateConfig(exp);
            EdaCase.Properties.ExtractCustomMetadataOffice = settings.MetadataCaptureMSOffice == 1;
            EdaCase.Properties.ExtractExifMetadata = settings.MetadataCaptureEXIF == 1;
            EdaCase.Properties.AssignSuspectExtensions = settings.FileFilterAutoAssignSuspect == 1;
            EdaCase.Properties.IdentifyHiddenText = settings.TextxHiddenText == 1;
            // Action 2 excludes the duplicates filter's items and any other value includes them.
            // DenistAction and FileFilterAction below follow the same 2-versus-other rule.
            if (settings.Action == 2)
            {
                UpdateDupIncludeItems(false);
            }
            else
            {
                UpdateDupIncludeItems(true);
            }
            if (settings.DenistAction == 2)
            {
                UpdateNistIncludeItems(false);
            }
            else
            {
                UpdateNistIncludeItems(true);
            }
            if (settings.FileFilterAction == 2)
            {
                EdaCase.Properties.IncludeUnspecifiedFileTypes = false;
            }
            else
            {
                EdaCase.Properties.IncludeUnspecifiedFileTypes = true;
            }
        }

        /// <summary>
        /// Fetches the named filter definition, sets its IncludeItems flag and submits it as a
        /// one-element list.
        /// </summary>
        void UpdateDupIncludeItems(bool includeItems)
        {
            var filter = EdaCase.FiltersModel.GetFilterDefinition("DuplicatesFilter");
            filter.IncludeItems = includeItems;
            EdaCase.FiltersModel.UpdateIncludeItemsValue(new List<IXVARO.EdaData.
                Filtering.FilterDefinition>() { filter }, true);
        }

        /// <summary>
        /// Same pattern as UpdateDupIncludeItems, applied to the NistFilter definition.
        /// </summary>
        void UpdateNistIncludeItems(bool includeItems)
        {
            var filter = EdaCase.FiltersModel.GetFilterDefinition("NistFilter");
            filter.IncludeItems = includeItems;
            EdaCase.FiltersModel.UpdateIncludeItemsValue(new List<IXVARO.EdaData.
                Filtering.FilterDefinition>() { filter }, true);
        }

        /// <summary>
        /// A mode of 0 or 2 widens its bound by one day, with the start moved earlier and the end
        /// moved later; modes 1 and 3 keep the date. For example, start day D with mode 0 gives
        /// D-1, and end day E with mode 2 gives E+1.
        /// </summary>
        void AddClosedDateFilter(DateTime date1, DateTime date2, int beforeAfter1, int beforeAfter2)
        {
            if (beforeAfter1 == 0 || beforeAfter1 == 2)
            {
                date1 = date1.AddDays(-1);
            }
            if (beforeAfter2 == 0 || beforeAfter2 == 2)
            {
                date2 = date2.AddDays(1);
            }
            EdaCase.FiltersModel.AddDateRangeFilter(date1, date2);
        }

        /// <summary>
        /// Null leaves that side of the range open. Mode 0 ends the day before, 1 ends on the date,
        /// 2 starts the day after and 3 starts on the date. Any other mode adds no filter.
        /// </summary>
        void AddOpenDateFilter(DateTime date1, int beforeAfter)
        {
            if (beforeAfter == 0)
            {
                EdaCase.FiltersModel.AddDateRangeFilter(null, date1.AddDays(-1));
            }
            else if (beforeAfter == 1)
            {
                EdaCase.FiltersModel.AddDateRangeFilter(null, date1);
            }
            else if (beforeAfter == 2)
            {
                EdaCase.FiltersModel.AddDateRangeFilter(date1.AddDays(1), null);
            }
            else if (beforeAfter == 3)
            {
                EdaCase.FiltersModel.AddDateRangeFilter(date1, null);
            }
        }

        void SetTimeZone(string timeZone)
        {
            // Every "GMT" is replaced with "UTC", case-sensitively, and the result must equal a
            // system DisplayName exactly. For example, a name starting "(GMT-05:00)" is searched
            // as "(UTC-05:00)".
            var utcTimeZone = timeZone.Replace("GMT", "UTC");
            var tif = TimeZoneInfo.GetSystemTimeZones().Where(p => p.DisplayName == utcTimeZone).FirstOrDefault();
            // When nothing matches, only an error is logged and TimeZoneId keeps its current
            // value.
            if (tif != null)
            {
                EdaCase.Properties.TimeZoneId = tif.Id;
            }
            else
            {
                Log.Error($"Error transferring time zone - {timeZone}");
            }
        }

        void ImportPasswords(string filePath)
        {
            // A relative path is resolved against the EDLoader directory.
            if (VELMELIA.GenUtils.Windows.WindowsPathExtensions.IsRelativePath(filePath)) filePath = System.IO.Path.Combine(Paths.EdLoaderDir, filePath);
            if (!System.IO.File.Exists(filePath))
            {
                Log.Warning($"EDL password file not found: {filePath}");
                return; // No passwords imported if file not found
            }
            // Each line, including empty ones, becomes one password. The list is assigned only
            // after the whole file is read, so a read error leaves the existing passwords in place
            // and is logged, not thrown.
            try
            {
                var passwords = new List<string>();
                using (var sr = System.IO.File.OpenText(filePath))
                {
                    while (!sr.EndOfStream)
                    {
                        passwords.Add(sr.ReadLine());
                    }
                }
                // The file's passwords replace the case list rather than being appended to it.
                EdaCase.Properties.Passwords = passwords;
            }
            catch (Exception ex)
            {
                Log.Error("Error transferring EDL passwords", ex);
            }
        }
    }
}
