using System;
using System.Threading;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Processes.Analytics
{
    /// <summary>
    /// A base class for an analytics process
    /// </summary>
    public abstract class AnalyticsProcessBase : JobProcess
    {
        protected const double UpdateInterval = 5d;

        /// <summary>
        /// Gets the exceptions type that is valid for this process
        /// </summary>
        protected abstract EdaExceptionType ExceptionType { get; }

        /// <summary>
        /// Checks if the schema is installed in the case data database.
        /// </summary>
        /// <returns>True if the schema is installed in the case data database. False otherwise.</returns>
        protected abstract bool IsSchemaInstalled();

        /// <summary>
        /// Installs the schema to the case data database.
        /// </summary>
        protected abstract void InstallSchema();

        /// <summary>
        /// Migrates the schema in the case data database.
        /// </summary>
        protected abstract void MigrateSchema();

        /// <summary>
        /// Executes the analytics process.
        /// </summary>
        /// <param name="job">The job associated with this process.</param>
        protected abstract void ExecuteAnalyticsProcess(Job job);

        /// <summary>
        /// Cancellation token source for stopping the analytics process
        /// </summary>
        protected readonly CancellationTokenSource CancellationTokenSource;

        /// <summary>
        /// Cancellation token
        /// </summary>
        protected readonly CancellationToken CancelToken;

        /// <summary>
        /// Constructs a new instance of the <see cref="AnalyticsProcessBase"/> class.
        /// </summary>
        /// <param name="edaCase">The active case model.</param>
        /// <param name="config">A configuration object for the process.</param>
        protected AnalyticsProcessBase(IEdaCase edaCase, ProcessConfig config)
            : base(edaCase, config)
        {
            //Setup cancellation
            CancellationTokenSource = new CancellationTokenSource();
            // The token is taken once. Cancelling the source in UpdateProcess signals this same
            // token to derived processes.
            CancelToken = CancellationTokenSource.Token;
        }

        /// <inheritdoc />
        public override void ExecuteJobProcess(Job job)
        {
            try
            {
                // An existing schema is migrated and a missing one is installed. Either way this
                // runs before any analytics work, and a failure here aborts the job.
                if (IsSchemaInstalled())
                {
                    MigrateSchema();
                }
                else
                {
                    InstallSchema();
                    Log.Info($"Successfully installed {Activity.GetDescription()} schema.");
                }

                Log.Info($"Starting {Activity.GetDescription()} process");

                ExecuteAnalyticsProcess(job);

                // Cancelled is read after the work returns, so a cancelled run still ends here
                // without an exception.
                Log.Info($"{Activity.GetDescription()}{(Cancelled ? " process was cancelled": " process completed successfully")}");
            }
            catch (Exception ex)
            {
                LogFailure(ex);
                // Every failure is logged, then rethrown as one abort type with the original as
                // the inner exception.
                throw new EdaProcessAbortException($"Fatal failure in {Activity.GetDescription()}", ex);
            }
        }

        /// <summary>
        /// Updates the Process item in the batch tracking table. All fields are optional.
        /// </summary>
        /// <param name="ignoreInterval">An override for the update interval.</param>
        /// <param name="checkMaxAgents">Passed on to the base update.</param>
        /// <param name="fileName">Ignored by this process.</param>
        /// <param name="fileSize">Ignored by this process.</param>
        /// <param name="retryCount">Ignored by this process.</param>
        internal override void UpdateProcess(bool ignoreInterval = false, bool checkMaxAgents = false, string fileName = null, long? fileSize = null, int? retryCount = null)
        {
            // fileName, fileSize and retryCount are not passed to the base update.
            base.UpdateProcess(ignoreInterval, checkMaxAgents);

            // Cancellation reaches CancelToken only when UpdateProcess is called. Calling Cancel
            // again on an already cancelled source has no further effect.
            if (Cancelled)
            {
                CancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Log the specified exception
        /// </summary>
        /// <param name="inventoryId">The related inventory id</param>
        /// <param name="ex">The exception to log</param>
        protected void LogDocumentError(int inventoryId, Exception ex)
        {
            var inventoryItem = EdaCase.InventoryItemModel.GetInventoryItem(inventoryId);
            // For an unknown inventory id, the error is recorded as a general exception with no
            // source or file reference.
            if (inventoryItem == null)
            {
                LogException(ex);
                return;
            }

            Log.Error($"Error occured while performing {Activity.GetDescription()} on a document. Id: {inventoryId}. Error: {ex.ToLogMessage()}");
            LogExceptionItem(new ExceptionItem
            {
                Activity = Activity,
                Category = EdaExceptionCategory.Analytics,
                InventoryId = inventoryId,
                ExceptionType = ExceptionType,
                SourceId = inventoryItem.SourceId,
                AgentInstanceId = AgentInstanceId,
                Message = ex.Message,
                FileRef = inventoryItem.CompositeName,
                Detail = ex.ToString()
            });
        }
        
        /// <summary>
        /// Log the specified exception
        /// </summary>
        /// <param name="ex">The exception to log</param>
        protected void LogException(Exception ex)
        {
            Log.Error($"Error occured while performing {Activity.GetDescription()}. Error: {ex.ToLogMessage()}");
            LogExceptionItem(new ExceptionItem
            {
                Activity = Activity,
                Category = EdaExceptionCategory.Analytics,
                ExceptionType = ExceptionType,
                Message = ex.Message,
                Detail = ex.ToString(),
                AgentInstanceId = AgentInstanceId
            });
        }
        
        /// <summary>
        /// Log the fatal failure
        /// </summary>
        /// <param name="ex">The exception to log</param>
        protected void LogFailure(Exception ex)
        {
            Log.Error($"Critical error occured while performing {Activity.GetDescription()}. Error: {ex.ToLogMessage()}");
            LogExceptionItem(new ExceptionItem
            {
                Activity = Activity,
                Category = EdaExceptionCategory.ProcessError,
                ExceptionType = EdaExceptionType.Other,
                Message = ex.Message,
                Detail = ex.ToString(),
                AgentInstanceId = AgentInstanceId,
                FileRef = "",
                InventoryId = 0,
                SourceId = 0
            });
        }

        private void LogExceptionItem(ExceptionItem exceptionItem)
        {
            // A document's earlier exception for this activity is replaced by the new one.
            // LogException leaves InventoryId null and LogFailure sets it to 0. Both fail this
            // test, because a lifted comparison with null is false, so only their message is
            // logged.
            if (exceptionItem.InventoryId > 0)
            {
                EdaCase.ExceptionsModel.DeleteException(exceptionItem.InventoryId!.Value, exceptionItem.Activity);
                EdaCase.ExceptionsModel.AddException(exceptionItem);
            }
            else
            {
                Log.Error(exceptionItem.Message);
            }
        }
    }
}
