/*
 * Builds the list of schema-versioned data migrations for an EDA case, each pairing a name and
 * schema version with an action on the case. The supplied case factory is wrapped in a Lazy, and
 * every migration receives the instance method CaseResolver as its factory, so all of them share
 * one case that is resolved on first execution. Each action runs inside the nested
 * EdaCodeMigration, which first asks SkipMigration whether the case's processing engine excludes
 * it, then runs the action and logs and rethrows any failure. Most actions delegate to models on
 * the case, such as time stamps, jobs, saved searches, source counters and the GUID migrator.
 */
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories;
using IXVARO.EdaData;
using IXVARO.EdaData.Search;
using IXVARO.SchemaManager;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Migration
{
    #region 7.8

    public class EdaCodeMigrationProvider : ICodeMigrationProvider
    {
        /// <summary>
        /// Building the provider does not touch the case; the factory runs at most once, on the
        /// first Execute that needs it, and that result is reused by every migration.
        /// </summary>
        private readonly Lazy<IEdaCase> caseResolver;

        public EdaCodeMigrationProvider(Func<IEdaCase> caseResolver)
        {
            this.caseResolver = new Lazy<IEdaCase>(caseResolver);
        }

        /// <summary>
        /// Builds a new list on each call, with schema versions in ascending order (12, 15, 16, 46,
        /// 48, 49, 130, 140, 143, 161, 162). CaseResolver is passed as a method group, so each
        /// migration gets a delegate that reads this provider's Lazy value.
        /// </summary>
        public IEnumerable<CodeMigration> GetCodeMigrations()
        {
            return new List<CodeMigration>()
            {
                Version12Migration(CaseResolver), //V12
                Version15Migration(CaseResolver), //V15
                ResolveFilterMigration(CaseResolver, "TimeStamp.Filters_LastModified", 16),
                ResolveFilterMigration(CaseResolver, "InventoryItems.IsFilteredFamily", 46),
                ResolveFilterMigration(CaseResolver, "InventoryItems.FamilyDates", 48),
                ResolveFilterMigration(CaseResolver, "PeopleMonikers", 49),
                UpdateFamilyFilterablesMigration(CaseResolver),
                SynchronizeCountersMigration(CaseResolver),
                GuidMigration(CaseResolver),
                EmailHashConfigurationMigration(CaseResolver),
                FamilySizeMigration(CaseResolver)
            };
        }

        /// <summary>
        /// Schema version 162: re-stamps filter time stamps, queues saved-search projection, marks
        /// every saved search for execution, recomputes tag counts at once, and resynchronizes
        /// analysis counters for cases at schema 140 or later.
        /// </summary>
        private static CodeMigration FamilySizeMigration(Func<IEdaCase> caseResolver)
        {
            return new EdaCodeMigration("FamilySize_Migration", 162, caseResolver, edaCase =>
                {
                    Log.Info("Executing data migration FamilySize_Migration");

                    var timeStampRepository = edaCase.TimeStamps;
                    // DateTime.MinValue counts as never set, and then Filters_LastResolved is left
                    // alone; otherwise it is set one day earlier, so a stored noon value becomes
                    // noon of the previous day.
                    var previousLastUpdated = timeStampRepository.GetTimeStamp(TimeStampRepository.TimeStampKeys.HACK_Inventory_LastUpdated);
                    if (!DateTime.Equals(DateTime.MinValue, previousLastUpdated))
                    {
                        timeStampRepository.SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastResolved, previousLastUpdated.AddDays(-1));
                    }
                    // This stamp and the job below happen on every run, whether or not the
                    // inventory time stamp was ever set.
                    timeStampRepository.SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);

                    edaCase.JobsModel.AddJob(Activities.ProjectSavedSearches);

                    // Mark all saved searches as pending execute. This will also cause all automatic tagging searches to be executed. This should cause all the actual tagging counts to be updated.
                    var searchModel = edaCase.SavedSearches;
                    searchModel.MarkSearchesForExecute(searchModel.GetAllSavedSearches(), true);

                    // Run the recalculation of tag counts now. Do it directly here instead of deferring it to be requested by the UI after opening the case.
                    // Cases may never be opened, which would leave the tag counts in a invalid state.
                    edaCase.TaggingModel.UpdateTagCounts();

                    // If before 8.0 synch counters again because the upgrade to 8.0 did not recalculate analysis counters.
                    // The purpose of re-synching the counters is to receive an accurate Excluded Duplicates counter.
                    // Doing it here is sufficient since after 8.0 we always deduplicate families together. That caused in 7.8 to have a bug where excluded duplicates counter was flipped.
                    if (edaCase.Properties.SchemaVersion >= 140) // version that 7.8 created.
                    {
                        edaCase.SourceModel.SynchronizeAnalysisCounters();
                    }

                    // Reached only when every preceding call returned without throwing; any
                    // exception propagates to EdaCodeMigration.Execute, which logs it as critical.
                    Log.Info("data migration FamilySize_Migration successful");
                });
        }

        /// <summary>
        /// Returns true for cases whose processing engine is IxvaroDirect or IxvaroIntercept, so none of
        /// these migrations touch those cases. Every other engine runs the migration.
        /// </summary>
        private static bool SkipMigration(string migrationName, string caseName)
        {
            // The engine is looked up by case name through a static management-model call, not
            // read from the case object; migrationName is used only in the log text.
            var processingEngine = IXVARO.Eda.Models.Management.IxvaroCaseManagementModel.GetProcessingEngine(caseName);
            switch (processingEngine)
            {
                case IXVARO.EdaCommon.Configuration.IxvaroProcessingEngine.IxvaroDirect:
                case IXVARO.EdaCommon.Configuration.IxvaroProcessingEngine.IxvaroIntercept:
                    Log.Info($"Skipping data migration [{migrationName}]. No need to run this migration in IXVARO legacy cases.");
                    return true;
            }

            return false;
        }

        private static CodeMigration EmailHashConfigurationMigration(Func<IEdaCase> caseResolver)
        {
            return new EdaCodeMigration("EmailHashConfiguration_DataMigration", 161, caseResolver, edaCase =>
            {
                Log.Info("Executing data migration EmailHashConfiguration_DataMigration");
                edaCase.CaseEmailHashConfigurationModel.ValidateEmailHashConfiguration();
                Log.Info("data migration EmailHashConfiguration_DataMigration successful");
            });
        }

        /// <summary>
        /// Aligns document GUIDs with the linked legacy case, using the most recent IxvaroDirect
        /// export to find it.
        /// </summary>
        private static CodeMigration GuidMigration(Func<IEdaCase> caseResolver)
        {
            return new EdaCodeMigration("GUID_DataMigration", 143, caseResolver, 
                edaCase =>
                {
                    Log.Info("Executing data migration GUID_DataMigration");
                    GuidDataMigrator dataMigrator = new GuidDataMigrator(edaCase);
                    dataMigrator.Migrate();
                    Log.Info("data migration GUID_DataMigration successful");
                }
            );
        }

        /// <summary>
        /// Shared builder for four migrations that differ only in name and schema version (16, 46,
        /// 48, 49); unlike the other actions, it logs only at the start.
        /// </summary>
        private static CodeMigration ResolveFilterMigration(Func<IEdaCase> caseResolver, string migrationName, int schemaVersion)
        {
            return new EdaCodeMigration(migrationName, schemaVersion, caseResolver, edaCase =>
            {
                Log.Info($"Executing data migration {migrationName}");
                var timeStampRepository = edaCase.TimeStamps;
                // FamilySize_Migration later reads this key to decide whether to move
                // Filters_LastResolved.
                timeStampRepository.SetTimeStamp(TimeStampRepository.TimeStampKeys.HACK_Inventory_LastUpdated);
                timeStampRepository.SetTimeStamp(TimeStampRepository.TimeStampKeys.Filters_LastModified);
                edaCase.JobsModel.AddJob(Activities.ProjectSavedSearches);
            });
        }

        private static CodeMigration SynchronizeCountersMigration(Func<IEdaCase> caseResolver)
        {
            // Schema version 140: resynchronizes analysis, exception, filter, export and duplicate
            // counters, in that order.
            return new EdaCodeMigration("Sources.SynchronizeCounters()", 140, caseResolver, edaCase =>
            {
                Log.Info("Executing data migration Sources.SynchronizeCounters()");
                var metadataModel = edaCase.SourceModel;
                metadataModel.SynchronizeAnalysisCounters();
                metadataModel.SynchronizeExceptionCounters();
                metadataModel.SynchronizeFilterCounters();
                metadataModel.SynchronizeExportCounters();
                edaCase.SourceModel.SynchronizeDuplicateCounters();
                Log.Info("data migration Sources.SynchronizeCounters() successful");
            });
        }

        /// <summary>
        /// Schema version 130; a single UpdateFamilyFilterables call sits between the log lines.
        /// </summary>
        private static CodeMigration UpdateFamilyFilterablesMigration(Func<IEdaCase> caseResolver)
        {
            return new EdaCodeMigration("InventoryItems.UpdateFamilyFilterables()", 130, caseResolver, edaCase =>
            {
                Log.Info("Executing data migration InventoryItems.UpdateFamilyFilterables()");
                edaCase.InventoryItemModel.UpdateFamilyFilterables(0);
                Log.Info("data migration InventoryItems.UpdateFamilyFilterables() successful");
            });
        }

        private static CodeMigration Version12Migration(Func<IEdaCase> caseResolver)
        {
            return new EdaCodeMigration("IndexRepository.ConfigureIndexes()", 12, caseResolver, edaCase =>
            {
                Log.Info("Executing data migration IndexRepository.ConfigureIndexes()");
                edaCase.IndexModel.ConfigureIndexes();
                Log.Info("data migration IndexRepository.ConfigureIndexes() successful");
            });
        }

        private static CodeMigration Version15Migration(Func<IEdaCase> caseResolver)
        {
            return new EdaCodeMigration("ExportRepository.UpdateLegacyExport()", 15, caseResolver, edaCase =>
            {
                Log.Info("Executing data migration ExportRepository.UpdateLegacyExport()");
                edaCase.ExportModel.UpdateLegacyExport();
                Log.Info("data migration ExportRepository.UpdateLegacyExport() successful");
            });
        }

        /// <summary>
        /// Reading Value runs the factory on first use, so any exception from it surfaces inside
        /// the calling migration's Execute and is logged there.
        /// </summary>
        private IEdaCase CaseResolver() { return caseResolver.Value; }

        /// <summary>
        /// Adapts a name, schema version, case factory and action into a CodeMigration; the base
        /// class receives the name and version, which Execute reads back as Name and SchemaVersion.
        /// </summary>
        private sealed class EdaCodeMigration : CodeMigration
        {
            private readonly Func<IEdaCase> caseResolver;
            private readonly Action<IEdaCase> executor;

            public EdaCodeMigration(string name, int schemaVersion, Func<IEdaCase> caseResolver, Action<IEdaCase> executor)
                : base(name, schemaVersion)
            {
                this.caseResolver = caseResolver;
                this.executor = executor;
            }

            public override void Execute()
            {
                try
                {
                    // Case resolution sits inside the try, so a failure while creating the case is
                    // also logged with this migration's name and version.
                    var edaCase = caseResolver();
                    // A skipped migration returns normally, so the caller sees the same outcome as
                    // a successful run.
                    if (SkipMigration(Name, edaCase.Properties.Name))
                    {
                        return;
                    }
                    executor(edaCase);
                }
                catch (Exception ex)
                {
                    Log.Critical($"Failure occured while applying migration {Name}, schema version: {SchemaVersion}, Exception: " + ex.ToLogMessage());
                    // The bare throw keeps the original exception and stack trace, so the failure
                    // still reaches the caller after it is logged.
                    throw;
                }
            }
        }
    }

    #endregion
}
