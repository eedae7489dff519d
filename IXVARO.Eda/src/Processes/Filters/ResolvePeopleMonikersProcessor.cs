/*
 * Rebuilds the case's people monikers, clearing this config's earlier Filtering exceptions first,
 * and records any failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;

namespace IXVARO.Eda.Processes.Filters
{
    public class ResolvePeopleMonikersProcessor: AgentProcessorBase
    {
        public string ExceptionConfig { get; set; }

        public override void Execute()
        {
            Log.Info("Beginning PeopleMonikers resolution");
            
            try
            {
                if (!string.IsNullOrWhiteSpace(ExceptionConfig))
                {
                    EdaCase.ExceptionsModel.DeleteExceptions(new List<EdaExceptionType>() { EdaExceptionType.Filtering }, ExceptionConfig);
                }

                EdaCase.PeopleMonikersModel.UpdatePeopleMonikers();                
            }
            catch (Exception ex)
            {
                // The error goes to the log here and to the exceptions store below, where the
                // message is fixed text and the detail carries the exception.
                Log.Error("Failure occurred attempting to resolve people monikers from emails");
                Log.Error(ex.ToLogMessage(20));

                LastException = ex;
                var exceptionItem = new ExceptionItem
                {
                    Activity = Activities.ResolvePeopleMonikers,
                    Category = EdaExceptionCategory.Warnings,
                    ExceptionType = EdaExceptionType.Filtering,
                    Message = "Failure occurred attempting to resolve people monikers from emails",
                    Detail = ex.ToLogMessage(20),
                    Config = Activities.ResolvePeopleMonikers.ToString(),
                    ProcSessId = this.ProcessingSessionId
                };
                EdaCase.ExceptionsModel.AddException(exceptionItem);
            }

            // Example: a run that ends with LastException set logs "Processing completed with
            // errors.", and otherwise it logs "Processing completed".
            Log.Info($"Processing completed{(LastException != null ? " with errors." : "")}");
        }
    }
}
