using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Processes
{
	/// <summary>
	///     Contains code common to the processing agents
	/// </summary>
	public abstract class AgentProcessorBase : IAgentProcessor
	{
		/// <summary>
		///     Message injected into the CSV if no data will be returned by the query
		/// </summary>
		public const string NoWorkMessage =
			"Could not find any work to do. The process will now exit. Work may have been picked up by another agent.";

		#region Implementation of IAgentProcessor

		/// <summary>
		///     Executes the process on the current thread
		/// </summary>
		/// <exception cref="ArgumentNullException">One of the required properties was not initialized</exception>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public virtual void Execute()
		{
		}

		/// <summary>
		///     The SQL ID of the agent instance
		/// </summary>
		public int AgentInstanceId { get; set; }

		/// <summary>
		///     Tracks progress for this process
		/// </summary>
		public IAgentProgress AgentProgress { get; set; }

		/// <summary>
		///     Process abort delegate
		/// </summary>
		public IsCancelledDelegate IsCancelledCallback { get; set; }

		/// <summary>
		///     The last exception to occur while processing
		/// </summary>
		public Exception LastException { get; set; }

		/// <summary>
		///     The type of process to execute
		/// </summary>
		public ProcessType ProcessType { get; set; }

		/// <summary>
		///     Process notification delegate
		/// </summary>
		public SendNotificationsDelegate SendNotificationsCallback { get; set; }

		/// <summary>
		///     The progress reporter callback
		/// </summary>
		public UpdateProgressDelegate UpdateProgressCallback { get; set; }

		/// <summary>
		///     The bitness change request callback
		/// </summary>
		public BitnessChangeDelegate BitnessChangeCallback { get; set; }

		/// <summary>
		///     The current processing session
		/// </summary>
		public int ProcessingSessionId { get; set; }
		/// <summary>
		///     A GUID string uniquely identifying this agent instance
		/// </summary>
		public string AgentUid { get; set; }
	  /// <summary>
	  ///     The current case
	  /// </summary>
	  public IEdaCase EdaCase { get; set; }
		#endregion

		/// <summary>
		///     Checks to see whether or not the process is cancelled; FALSE if no callback has been initialized
		/// </summary>
		/// <returns>True if the process has been cancelled, otherwise false</returns>
		public virtual bool IsCancelled()
		{
			// With no callback set, the process is treated as never cancelled.
			return IsCancelledCallback != null && IsCancelledCallback();
		}

		/// <summary>
		///     Sends notifications through the notification callback
		/// </summary>
		/// <param name="notification"></param>
		public void SendNotifications(NotificationData notification)
		{
			// Does nothing when no notification callback is set.
			SendNotificationsCallback?.Invoke(notification);
		}

		/// <summary>
		///     Determines whether data requires different bitness process than the one currently
		///     running
		/// </summary>
		public void DataRequiresDifferentBitness()
		{
			// Only signals the request; the callback decides what to do, and nothing happens if
			// none is set.
			BitnessChangeCallback?.Invoke();
		}

		/// <summary>
		///     Deletes a directory in a suppressed manner
		/// </summary>
		/// <param name="directory"></param>
		/// <param name="recursive"></param>
		/// <returns>True if the directory was deleted, or false otherwise</returns>
		protected static bool TryDeleteDirectory(string directory, bool recursive)
		{
			// Any failure, including a missing directory, a locked file or a bad path, is
			// swallowed and reported as false.
			try
			{
				Directory.Delete(directory, recursive);

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		///     Updates the progress of the current process
		/// </summary>
		/// <param name="ignoreInterval"> (Optional) </param>
		/// <param name="checkMaxAgents"> (Optional) </param>
		/// <param name="fileName"> (Optional) </param>
		/// <param name="fileSize"> (Optional) </param>
		/// <param name="retryCount"> Number of retries to attempt, in the underlying SQL connection
		///   </param>
		public virtual void UpdateProcess(bool ignoreInterval = false, bool checkMaxAgents = false,
			string fileName = null, long? fileSize = null, int? retryCount = null)
		{
			// Progress is dropped silently when no callback is set; all the optional arguments are
			// passed on unchanged.
			if (UpdateProgressCallback != null)
			{
				UpdateProgressCallback(ignoreInterval, checkMaxAgents, fileName, fileSize, retryCount);
			}
		}
	}
}
