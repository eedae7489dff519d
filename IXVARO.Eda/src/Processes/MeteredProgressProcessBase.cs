using System;

namespace IXVARO.Eda.Processes
{
	/// <summary>
	///     Base class for processes containing container extraction
	/// </summary>
	public abstract class MeteredProgressProcessBase : ProcessBase
	{
		/// <summary>
		/// A megabyte
		/// </summary>
		private const long MegaByte = 1024 * 1024;

		/// <summary>
		/// How many documents should be processed before the ProgressAgent is updated
		/// </summary>
		private const int ProgressReportingCountDelay = 50;
		/// <summary>
		/// The number of megabytes that should be processed before the ProgressAgent is updated
		/// </summary>
		private const long ProgressReportingSizeDelay = 25 * MegaByte;

		/// <summary>
		/// Set when the object is built, so the throughput counts time from construction.
		/// </summary>
		protected DateTime Start = DateTime.Now;

		protected MeteredProgressProcessBase(Models.IEdaCase edaCase, ProcessConfig config)
			: base(edaCase, config)
		{
		}

		protected MeteredProgressProcessBase(Models.IEdaCase edaCase, ProcessConfig config, bool logCommonStartupInfo)
			: base(edaCase, config, logCommonStartupInfo)
		{

		}

		/// <summary>
		///     Number of documents in this process
		/// </summary>
		protected int DocumentCounter { get; set; }

		/// <summary>
		/// Updates the processing progress throughput
		/// </summary>
		/// <param name="ignoreInterval">Whether to ignore the internal update delay</param>
		/// <param name="checkMaxAgents"></param>
		/// <param name="fileName">The file being processed</param>
		/// <param name="fileSize">The size of the file being processed</param>
		/// <param name="retryCount">Number of retries to attempt, in the underlying SQL connection</param>
		internal override void UpdateProcess(bool ignoreInterval = false, bool checkMaxAgents = false, string fileName = null, long? fileSize = null, int? retryCount = null)
		{
			var seconds = DateTime.Now.Subtract(Start);

			// Input size plus container bytes handled in this run only; bytes from an earlier run
			// are subtracted.
			var new1 = ProcessAgent.InputSize + ProcessAgent.ContainerProcessed - ProcessAgent.ContainerPreviouslyProcessed;
			// Bytes per second despite the name; 50 MB over 100 s gives 524288.
			var avgeSecondsPerDocument = new1 / seconds.TotalSeconds;

			// Throughput is published only past 25 MB or more than 50 documents, so early small
			// samples do not skew it.
			if (new1 > ProgressReportingSizeDelay || DocumentCounter > ProgressReportingCountDelay)
			{
				ProcessAgent.Throughput = avgeSecondsPerDocument;
			}

			// apparently this needs to be done after setting its throug
			base.UpdateProcess(ignoreInterval, checkMaxAgents, fileName, fileSize, retryCount);
		}
	}
}
