using VELMELIA.Logging;
using IXVARO.Analytics.Common.Database;
using IXVARO.Eda.Analytics;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using ZalsaRen.Analytics.EmailThreading;
using ZalsaRen.Analytics.EmailThreading.Sql;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace IXVARO.Eda.Processes.Analytics
{
    /// <summary>
    /// Keeps the email-thread store in step with the case inventory: removes documents no longer in
    /// it, ingests new ones, then rebuilds threads only when something changed.
    /// </summary>
    public class EmailThreadingProcess : AnalyticsProcessBase
    {
        private readonly IEmailThreadingProject _threadingProject;
        private readonly NotificationData Notification = new NotificationData()
        {
            Activity = Activities.EmailThreading
        };
        public EmailThreadingProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
            this._threadingProject = EmailThreadingProjectFactory.Create(edaCase);
            // Calls a non-public static initializer by reflection, passing the hash of this
            // assembly's full name; the lookup fails at runtime if the method is renamed or its
            // signature changes.
            typeof(Framework).GetMethod("InitializeFramework", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[]
            {
                Assembly.GetExecutingAssembly().FullName.GetHashCode()
            });
        }

        protected override Activities Activity
        {
            get
            {
                return Activities.EmailThreading;
            }
        }

        protected override EdaExceptionType ExceptionType
        {
            get
            {
                return EdaExceptionType.EmailThreading;
            }
        }

        protected override bool IsSchemaInstalled()
        {
            // Each schema step builds its own database from the case connection string; the schema
            // check, install and upgrade all use the same arguments, so they target the same
            // database.
            return ZalsaRen.Analytics.EmailThreading.Sql.SchemaManager.SchemaExists(new SqlDatabase(base.EdaCase.Connector.GenerateConnectionString(false, 5), null, null));
        }

        protected override void InstallSchema()
        {
            ZalsaRen.Analytics.EmailThreading.Sql.SchemaManager.InstallThreadingSchema(new SqlDatabase(base.EdaCase.Connector.GenerateConnectionString(false, 5), null, null));
        }

        protected override void MigrateSchema()
        {
            ZalsaRen.Analytics.EmailThreading.Sql.SchemaManager.UpgradeSchema(new SqlDatabase(base.EdaCase.Connector.GenerateConnectionString(false, 5), null, null));
        }

        protected override void ExecuteAnalyticsProcess(Job job)
        {
            // Progress is reported once before the timer starts and then every five seconds, so a
            // long ingest or threading run still shows activity.
            TimeSpan timeSpan = TimeSpan.FromSeconds(5.0);
            Stopwatch stopwatch = Stopwatch.StartNew();
            base.UpdateProcess(false, false, null, null, null);
            try
            {
                using (Timer timer = new Timer(delegate(object x)
			    {
				    base.UpdateProcess(false, false, null, null, null);
			    }, null, timeSpan, timeSpan))
                {
                    // Deletions run before ingestion so that threading sees the current document
                    // set; both counts feed the skip decision below.
                    int removedCount = this.DeleteRemovedDocuments(this.CancelToken);
                    Log.Info("Removed " + removedCount.ToString("N0") + " deleted documents");
                    int ingestedCount = this._threadingProject.IngestNewDocuments(this.CancelToken, delegate(int count, Exception ex)
				    {
					    this.LogDocumentError(count, ex);
				    });
                    Log.Info("Ingested " + ingestedCount.ToString("N0") + " new documents");
                    // Threading is rebuilt only when at least one document was removed or added;
                    // with zero of each the stored threads stay as they are and no notification is
                    // sent.
                    if (removedCount + ingestedCount == 0)
                    {
                        Log.Info("Skipping thread analysis: No new or removed documents were found.");
                    }
                    else
                    {
                        this._threadingProject.PerformThreading(this.CancelToken);
                        Log.Info($"Processed {(removedCount + ingestedCount).ToString("N0")} documents in {stopwatch.Elapsed.ToString()}");
                        this.Notification.DocCount = ingestedCount + removedCount;
                        // A run cancelled during threading still reaches this point, so the flag
                        // is checked to avoid notifying about unfinished work.
                        if (!this.Cancelled)
                        {
                            this.SendEmailNotifications(this.Notification);
                        }
                    }
				}
            }
            catch (OperationCanceledException)
            {
                Log.Warning("Processing canceled");
            }
        }

        /// <summary>
        /// Returns how many stored documents were dropped because their ids no longer appear among
        /// the case's content items; an empty inventory removes every stored document.
        /// </summary>
        private int DeleteRemovedDocuments(CancellationToken cancelToken)
        {
            ICollection<int> inventoryIds = base.EdaCase.ContentItemModel.GetInventoryItemIdsForAllContentItems();
            // Checked between the two potentially large id loads so cancellation takes effect
            // before the comparison starts.
            cancelToken.ThrowIfCancellationRequested();
            IEnumerable<int> existingDocumentIds = this._threadingProject.GetExistingDocumentIds();
            cancelToken.ThrowIfCancellationRequested();
            List<int> obsoleteDocumentIds = existingDocumentIds.Except(inventoryIds).ToList<int>();
            this._threadingProject.DeleteExistingDocuments(obsoleteDocumentIds, cancelToken);
            return obsoleteDocumentIds.Count;
        }
    }
}
