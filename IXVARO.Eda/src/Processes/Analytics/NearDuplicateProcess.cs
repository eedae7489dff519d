using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Analytics.Common;
using IXVARO.Eda.Analytics;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using ZalsaRen.Analytics.NearDuplicate;
using System;
using System.Diagnostics;
using System.Threading;

namespace IXVARO.Eda.Processes.Analytics
{
    /// <summary>
    /// Indexes and compares documents for near-duplicates: removes missing documents, ingests new
    /// ones, then compares them unless nothing changed and the project reports itself up to date.
    /// </summary>
    public class NearDuplicateProcess : AnalyticsProcessBase
    {
        private readonly INearDuplicateProject _ndProject;
        private readonly NotificationData Notification = new NotificationData()
        {
            Activity = Activities.NearDuplicates
        };
        public NearDuplicateProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
            this._ndProject = NearDuplicateProjectFactory.Create(edaCase);
        }

        protected override Activities Activity
        {
            get
            {
                // Reports as the indexing activity, while notifications are sent under the
                // near-duplicates activity.
                return Activities.NearDuplicateIndexing;
            }
        }

        protected override EdaExceptionType ExceptionType
        {
            get
            {
                return EdaExceptionType.NearDuplicateIndexing;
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
            using (new Timer(delegate(object x)
		    {
			    base.UpdateProcess(false, false, null, null, null);
		    }, null, timeSpan, timeSpan))
            {
                // Deletion takes no cancel token, so cancelling cannot interrupt this step.
                int removedCount = this._ndProject.DeleteMissingDocuments();
                Log.Info($"{this.Activity.GetDescription()}: Finished removing {removedCount.ToString("N0")} deleted documents.");
                Stopwatch stopwatch = Stopwatch.StartNew();
                int ingestedCount = this._ndProject.IngestNewDocuments(this.CancelToken, new EventHandler<EventArgs<IngestionException>>(this.ErrorCallback));
                stopwatch.Stop();
                Log.Info($"{this.Activity.GetDescription()}: Finished loading/updating {ingestedCount.ToString("N0")} new documents in {stopwatch.Elapsed.ToString()}.");
                // Both conditions are needed to skip: even with no added or removed documents,
                // comparison still runs when the project says it is not up to date.
                if (removedCount + ingestedCount == 0 && this._ndProject.GetIsUpToDate())
                {
                    Log.Info(this.Activity.GetDescription() + ": Indexing skipped: No new or removed documents were found.");
                }
                else
                {
                    stopwatch = Stopwatch.StartNew();
                    // Comparison errors are passed to the callback and logged, not thrown, so one
                    // bad document does not stop the run.
                    this._ndProject.CompareDocuments(this.CancelToken, new EventHandler<ProcessingErrorEventArgs>(this.ErrorCallback));
                    stopwatch.Stop();
                    Log.Info("Complete comparisons in: " + stopwatch.Elapsed.ToString());
                    Log.Info("Completed near-duplicate analysis");
                    this.Notification.DocCount = ingestedCount + removedCount;
                    // Only an uncancelled run sends a notification; the document count is set
                    // either way.
                    if (!this.Cancelled)
                    {
                        this.SendEmailNotifications(this.Notification);
                    }
                }
            }
        }

        private void ErrorCallback(object sender, ProcessingErrorEventArgs args)
        {
            // Error messages are formatted by ToLogMessage with an argument of 20.
            Log.Error("Error: " + args.Exception.ToLogMessage(20));
        }

        private void ErrorCallback(object sender, EventArgs<IngestionException> args)
        {
            Log.Error("Error: " + args.Value.ToLogMessage(20));
        }
    }
}
