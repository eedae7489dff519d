using System;
using System.Data.Common;
using IXVARO.EdaData;
using IXVARO.Eda.Models;
using IXVARO.Eda.Util;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Processes.Estimates
{
    /// <summary>
    /// Estimates remaining time for one activity from its queued byte total and the agents'
    /// measured throughput.
    /// </summary>
    public abstract class ProcessEstimatorBase : Data.DataManagerBase
    {
        /// <summary>
        /// Returns the total size of the items waiting in the queue for this activity.
        /// </summary>
        public abstract long GetTotalQueueSize();

        protected ProcessEstimatorBase(IEdaCase edaCase)
            : base(edaCase)
        {
        }

        /// <summary>
        /// Gets a string with the formatted estimate of time remaining to complete the current activity, depending on how many agents are running.
        /// </summary>
        public virtual string TimeRemainingString(Activities activity, int numAgents)
        {
            //if no agents can process, return an empty string.
            if (numAgents < 1)
            {
                return string.Empty;
            }

            // A zero TimeSpan from TimeRemaining means no throughput is known yet, so it is shown
            // as "<calculating>" rather than as a finished time.
            TimeSpan timeRemaining = TimeRemaining(activity, numAgents);
            if (timeRemaining == TimeSpan.Zero)
            {
                return "<calculating>";
            }
            
            return timeRemaining.TotalMinutes < 1 
                ? "< 1 min" 
                : string.Format(new TimeSpanFormatProvider(), "{0:HM}", timeRemaining);
        }

        /// <summary>
        /// Gets the estimated time remaining to complete the current activity, depending on how many agents are running.
        /// </summary>
        public virtual TimeSpan TimeRemaining(Activities activity, int numAgents)
        {
            // Zero is the "unknown" value: it is returned when there are no agents or no positive
            // throughput.
            var timeRemaining = TimeSpan.Zero;
            if (numAgents < 1)
            {
                return timeRemaining;
            }

            long totalActivitySize = GetTotalQueueSize();
            // An empty queue yields one second, not zero, so callers do not treat it as still
            // calculating.
            if (totalActivitySize == 0L)
            {
                return new TimeSpan(0, 0, 0, 1);
            }

            double throughput;
            long containerProcessed;
            GetCurrentThroughput(activity, out throughput, out containerProcessed);
            if (throughput > 0.0)
            {
                // Divides the remaining bytes by the combined rate of all agents. For example,
                // 10,000,000 bytes with 2,000,000 already processed at 1,000 bytes/s on 4 agents
                // gives 8,000,000 / 4,000 = 2,000 seconds.
                timeRemaining = TimeSpan.FromSeconds((totalActivitySize - containerProcessed) / (throughput * numAgents));
                //TimeSpan.FromSeconds() rounds the value to millisecond accuracy, so small-ish values can become 00:00:00. 
                //We want to return the smallest nonzero value we can in this case.
                if (timeRemaining == TimeSpan.Zero)
                {
                    timeRemaining = new TimeSpan(0, 0, 0, 1);
                }
            }
            
            return timeRemaining;
        }

        /// <summary>
        /// Both outputs stay 0 when there is no case or the lookup throws a DbException, which
        /// makes TimeRemaining report zero.
        /// </summary>
        protected virtual void GetCurrentThroughput(Activities activity, out double throughput, out long containerProcessed)
        {
            throughput = 0;
            containerProcessed = 0;
            if (EdaCase != null)
            {
                try
                {
                    AgentProgressInfo progress = EdaCase.EdaEnvironment.EdaAgents.CurrentThroughput(activity);
                    throughput = progress.Throughput;
                    containerProcessed = progress.ContainerProcessed;
                }
                catch (DbException)
                {
                    //don't rethrow, this is just an estimated value
                }
            }
        }
    }
}
