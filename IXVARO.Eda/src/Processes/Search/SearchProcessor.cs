/*
 * Runs the case's pending saved searches in batches until none remain or the process is cancelled.
 * Each batch runs on a worker thread while the calling thread polls every 500 ms, updating process
 * progress and aborting the worker on cancellation. Execution info from the search engine is
 * logged through a static handler.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.SavedSearches;
using VELMELIA.Logging;
using IXVARO.Eda.Util;
using IXVARO.EdaData.Search;
using System.Threading;

namespace IXVARO.Eda.Processes.Search
{
    public class SearchProcessor : AgentProcessorBase
    {
        public override void Execute()
        {
            DtSearchUtil.SetDtSearchEnginePath();
            try
            {
                while (IsCancelled() == false)
                {
                    ICollection<SavedSearch> searchesToRun = EdaCase.SavedSearchModel.GetPendingSearches();
                    if (searchesToRun.Count == 0)
                    {
                        return;
                    }

                    ExecuteSearches(searchesToRun);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error running search:  " + ex.ToLogMessage());
                throw;
            }
        }

        public void ExecuteSearches(IEnumerable<SavedSearch> searchesToRun)
        {
            // The handler is subscribed before the thread starts and removed after the polling
            // loop, so each batch adds exactly one handler and earlier batches leave none behind.
            EdaCase.SavedSearches.OnExecutionInfo += SavedSearches_OnExecutionInfo;
            var searchThread = new Thread(() => EdaCase.SavedSearches.Execute(searchesToRun));
            searchThread.Start();
            while (searchThread.IsAlive)
            {
                if (IsCancelled())
                {
                    searchThread.Abort();
                    break;
                }

                UpdateProcess(false, false);
                Thread.Sleep(500);
            }

            EdaCase.SavedSearches.OnExecutionInfo -= SavedSearches_OnExecutionInfo;
        }

        private static void SavedSearches_OnExecutionInfo(SearchExecutionInfo searchExecutionInfo)
        {
            // Completed searches log their Id, memory, result count with group separators and
            // elapsed time, while other notifications log only their text.
            if (searchExecutionInfo.SearchCompleted)
            {
                Log.Info($"ID:[{searchExecutionInfo.SearchID}]  RAM:[{searchExecutionInfo.Memory}]  CNT:[{searchExecutionInfo.ResultCount:N0}]  TM:[{searchExecutionInfo.ElapsedTime}]");
            }
            else
            {
                Log.Info(searchExecutionInfo.Text);
            }
        }
    }
}
