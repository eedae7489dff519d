/*
 * Resolves the case's filters for one processing session after deleting the earlier Filtering
 * exceptions stored under ExceptionConfig.
 */
using System;
using System.Collections.Generic;
using VELMELIA.Logging;
using IXVARO.Eda.Filters;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;

namespace IXVARO.Eda.Processes.Filters
{
    public class ResolveFiltersProcessor: AgentProcessorBase
    {
        public string ExceptionConfig { get; set; }

        public override void Execute()
        {
            try
            {
                Log.Info("Processing Session Id: {0}", this.ProcessingSessionId);

                // A blank config skips the cleanup, so old exceptions remain.
                if (!string.IsNullOrWhiteSpace(this.ExceptionConfig))
                {
                    this.EdaCase.ExceptionsModel.DeleteExceptions(new List<EdaExceptionType>() { EdaExceptionType.Filtering }, this.ExceptionConfig);
                }
                
                EdaCase.FiltersModel.ResolveFilters(ProcessingSessionId);                
            }
            catch (Exception ex)
            {
                // Any failure, including one during cleanup, is recorded as a Warnings-category
                // Filtering exception for this session and kept in LastException instead of being
                // rethrown.
                var exceptionItem = new ExceptionItem
                {
                    Activity = Activities.ResolveFilters,
                    Category = EdaExceptionCategory.Warnings,
                    ExceptionType = EdaExceptionType.Filtering,
                    Message = ex?.Message ?? "",
                    Detail = ex?.ToLogMessage(20) ?? "",
                    Config = Activities.ResolveFilters.ToString(),
                    ProcSessId = this.ProcessingSessionId
                };
                EdaCase.ExceptionsModel.AddException(exceptionItem);

                LastException = ex;
            }
        }
    }
}
