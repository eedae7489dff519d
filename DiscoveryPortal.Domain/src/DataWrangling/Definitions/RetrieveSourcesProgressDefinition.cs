/*
 * Carries a snapshot of a source retrieval job: the current directory, file, file size and file
 * type, running totals of directories visited, files retrieved and their combined size, and
 * completion flags. Every member is init-only except RetrievalCancelled, which can still be set
 * after construction. FilesRetrievedThroughput is computed on each read from FilesRetrieved and
 * RetrievalElapsedTime.
 */
using DiscoveryPortal.Domain.Jobs;
using System;

namespace DiscoveryPortal.Domain.DataWrangling.Definitions
{
	public sealed record RetrieveSourcesProgressDefinition: WranglerBaseJobDefinition
	{
		private readonly string currentDirectory;
		private readonly string currentFile;
		private readonly long currentFileSize;
		private readonly string currentFiletype;
		private readonly int directoriesVisited;
		private readonly bool enhancedFileIdentification;
		private readonly int filesRetrieved;
		private readonly long filesSize;
		/// <summary>
		/// Not readonly because RetrievalCancelled has a setter rather than an init accessor.
		/// </summary>
		private bool retrievalCancelled;
		private readonly bool retrievalComplete;
		private readonly TimeSpan retrievalElapsedTime;
		public string CurrentDirectory { get => currentDirectory; init => currentDirectory = value; }
		public string CurrentFile { get => currentFile; init => currentFile = value; }
		public long CurrentFileSize { get => currentFileSize; init => currentFileSize = value; }
		public string CurrentFiletype { get => currentFiletype; init => currentFiletype = value; }
		public int DirectoriesVisited { get => directoriesVisited; init => directoriesVisited = value; }
		public bool EnhancedFileIdentification { get => enhancedFileIdentification; init => enhancedFileIdentification = value; }
		public int FilesRetrieved { get => filesRetrieved; init => filesRetrieved = value; }
		/// <summary>
		/// Gives files per second, so 120 files over 60 seconds yields 2.0. A zero elapsed time
		/// returns 0.0 instead of the Infinity or NaN that the double division would produce.
		/// </summary>
		public double FilesRetrievedThroughput => RetrievalElapsedTime != TimeSpan.Zero ? FilesRetrieved / RetrievalElapsedTime.TotalSeconds : 0.0;
		public long FilesSize { get => filesSize; init => filesSize = value; }
		public bool RetrievalCancelled { get => retrievalCancelled; set => retrievalCancelled = value; }
		public bool RetrievalComplete { get => retrievalComplete; init => retrievalComplete = value; }
		public TimeSpan RetrievalElapsedTime { get => retrievalElapsedTime; init => retrievalElapsedTime = value; }
	} // public sealed record RetrieveSourcesProgressDefinition
}
