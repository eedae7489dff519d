/*
 * Marks inventory items through NistHashProvider, first deleting this config's earlier Filtering
 * exceptions so a rerun does not pile them up.
 */
using System;
using System.Collections.Generic;
using VELMELIA.Logging;
using IXVARO.Eda.Filters;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;

namespace IXVARO.Eda.Processes.Filters
{
    public class NistProcessor: AgentProcessorBase
    {
        /// <summary>
        /// The config whose Filtering exceptions are deleted before each run; when it is blank,
        /// nothing is deleted.
        /// </summary>
        public string ExceptionConfig { get; set; }

        public override void Execute()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(this.ExceptionConfig))
                {
                    this.EdaCase.ExceptionsModel.DeleteExceptions(new List<EdaExceptionType>() { EdaExceptionType.Filtering }, this.ExceptionConfig);
                }

                using (var provider = new NistHashProvider(this.EdaCase))
                {
                    provider.IdentifyNistItems();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one during cleanup, is stored as a Warnings-category
                // exception and kept in LastException rather than rethrown, leaving the caller to
                // decide.
                var exceptionItem = new ExceptionItem
                {
                    Activity = Activities.NistFilter,
                    Category = EdaExceptionCategory.Warnings,
                    ExceptionType = EdaExceptionType.Filtering,
                    Message = ex?.Message ?? "",
                    Detail = ex?.ToLogMessage(20) ?? "",
                    Config = Activities.NistFilter.ToString(),
                    ProcSessId = this.ProcessingSessionId
                };
                EdaCase.ExceptionsModel.AddException(exceptionItem);

                LastException = ex;
            }
        }
    }
}
