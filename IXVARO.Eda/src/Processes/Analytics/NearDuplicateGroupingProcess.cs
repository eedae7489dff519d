using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Analytics.Common.DataStructures;
using IXVARO.Eda.Analytics;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using ZalsaRen.Analytics.NearDuplicate;
using System;
using System.Collections.Generic;
using System.Threading;

namespace IXVARO.Eda.Processes.Analytics
{
    /// <summary>
    /// Groups the near-duplicate results for the documents of one export, whose id comes from the
    /// job parameter.
    /// </summary>
    public class NearDuplicateGroupingProcess : AnalyticsProcessBase
    {
        private readonly INearDuplicateProject _ndProject;
        public NearDuplicateGroupingProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
            this._ndProject = NearDuplicateProjectFactory.Create(edaCase);
        }

        protected override Activities Activity
        {
            get
            {
                return Activities.NearDuplicateGrouping;
            }
        }

        protected override EdaExceptionType ExceptionType
        {
            get
            {
                return EdaExceptionType.NearDuplicateComparing;
            }
        }

        protected override bool IsSchemaInstalled()
        {
            return this._ndProject.IsSchemaInstalled();
        }

        protected override void InstallSchema()
        {
            this._ndProject.InstallSchema();
        }

        protected override void MigrateSchema()
        {
            int schemaVersion = this._ndProject.MigrateSchema();
            if (schemaVersion > 0)
            {
                Log.Info($"Upgraded {this.Activity.GetDescription()} schema to version {schemaVersion.ToString()}");
            }
        }

        protected override void ExecuteAnalyticsProcess(Job job)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(5.0);
            // The timer reports progress every five seconds while grouping runs.
            using (new Timer(delegate(object x)
		    {
			    base.UpdateProcess(false, false, null, null, null);
		    }, null, timeSpan, timeSpan))
            {
                int exportId = job.Parameter;
                // Compares the threshold stored for this export with the case's current setting
                // and only warns about a difference, so grouping always proceeds with the current
                // value.
                this.CheckForNearDupeThresholdChange(exportId);
                // The item set is loaded before the try block, so a cancellation or failure while
                // loading is not caught by the handler below.
                ISet<int> exportItems = this.GetExportItems(exportId);
                try
                {
                    this._ndProject.GroupDocuments(exportId, exportItems, base.EdaCase.Properties.NearDupeComparisonThreshold, this.CancelToken);
                    Log.Info($"Finished grouping {exportItems.Count.ToString()} documents");
                }
                catch (OperationCanceledException)
                {
                    Log.Warning("Grouping process canceled");
                }
            }
        }

        private void CheckForNearDupeThresholdChange(int exportId)
        {
            int? nearDupeThreshold = this._ndProject.GetNearDupeThreshold(exportId);
            int nearDupeComparisonThreshold = base.EdaCase.Properties.NearDupeComparisonThreshold;
            // No stored threshold (a first run for this export) produces no warning.
            if (nearDupeThreshold != null && nearDupeThreshold.Value != nearDupeComparisonThreshold)
            {
                Log.Warning($"Near-duplicate threshold has changed. Previous results processed at {nearDupeThreshold.Value}, Subsequent results processed at {nearDupeComparisonThreshold}");
            }
        }

        private ISet<int> GetExportItems(int exportId)
        {
            // Inventory ids for the export are held in a bit-array-backed set.
            return new BitArrayIntegerCollection(base.EdaCase.ExportItemsModel.GetInventoryIdsForExport(exportId, false));
        }
    }
}
