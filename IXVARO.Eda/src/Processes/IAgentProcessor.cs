using System;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Processes
{
    /// <summary>
    /// Contract for an agent that runs one processing job and talks back to its manager through
    /// callbacks.
    /// </summary>
    public interface IAgentProcessor
    {
        /// <summary>
        /// Init-only, so the case can be set only while the object is being built.
        /// </summary>
        IEdaCase EdaCase { get; set; }

        public int AgentInstanceId { get; set; }

        IAgentProgress AgentProgress { get; set; }

        int ProcessingSessionId { get; set; }

        string AgentUid { get; set; }
        
        /// <summary>
        /// Lets the running job poll the manager for cancellation; IsCancelled is the usual entry
        /// point.
        /// </summary>
        IsCancelledDelegate IsCancelledCallback { get; set;}

        Exception LastException { get; set; }

        /// <summary>
        /// Invoked when a file needs a process of the other bitness.
        /// </summary>
        BitnessChangeDelegate BitnessChangeCallback { get; set; }

        ProcessType ProcessType { get; set; }

        /// <summary>
        /// A callback reference to send a notification back to the manager in AgentInstance in the main process.
        /// There a notification will be created and be displayed to the end user
        /// </summary>
        SendNotificationsDelegate SendNotificationsCallback { get; set; }
        
        /// <summary>
        /// A callback reference to be called when any process agent updates the progress of job it
        /// is executing. The callback signature matches that of AgentProgress::Update function
        /// </summary>
        UpdateProgressDelegate UpdateProgressCallback { get; set; }
        
        /// <summary>
        /// Runs the job; progress, notifications and cancellation all go through the callbacks set
        /// above.
        /// </summary>
        public void Execute();

        public bool IsCancelled();

        /// <summary>
        /// This delegate is here to ensure in the case the file needs to be opened in a 32 bit app but the process is running in a 64 bit app
        ///  that a 32 bit process is spun up for this file.
        /// </summary>
        void DataRequiresDifferentBitness();

        /// <summary>
        /// Use to update the progress of the process executing on a current batch of FIM it is processing
        /// </summary>
        void UpdateProcess(bool ignoreInterval = false, bool checkMaxAgents = false, string fileName = null,
            long? fileSize = null, int? retryCount = null);
        /// <summary>
        /// Sends a notification through SendNotificationsCallback.
        /// </summary>
        void SendNotifications(NotificationData notification);
    }
    /// <summary>
    /// Returns true once the manager has asked the job to stop.
    /// </summary>
    public delegate bool IsCancelledDelegate();
    public delegate void BitnessChangeDelegate();
    public delegate void SendNotificationsDelegate(NotificationData notification);
}
