using System;
using Relativity.TransferApi.Interfaces;

namespace Relativity.TransferApi.Azure
{
	/// <summary>
	/// Shared defaults and limits for the Azure transfer client; several values forward to the core
	/// constants.
	/// </summary>
	internal static class AzureConstants
	{
		/// <summary>
		/// Timeout for index enumerator (remote).
		/// </summary>
		public static readonly TimeSpan ENHANCED_NETWORK_TIMEOUT = TimeSpan.FromMinutes(5);

		/// <summary>
		/// Gets the number of milliseconds between polling to see if the transfer progress has been updated.
		/// Lowest threshold in which to set is: 200ms
		/// </summary>
		public static int ProgressUpdateIntervalInMilliseconds => 200;

		/// <summary>
		/// Gets the total time of which to calculate the current transfer rate per second.
		/// </summary>
		public static TimeSpan CurrentTransferRateApproximationTimeWindow => TimeSpan.FromSeconds(10);

		/// <summary>
		/// Gets the frequency in seconds in which to calculate the current transfer rate per second.
		/// </summary>
		public static TimeSpan CurrentTransferRateApproximationFrequency => TimeSpan.FromSeconds(.5);

		/// <summary>
		/// Number of items requested per page when enumerating remote storage.
		/// </summary>
		public const int REMOTE_ENUMERATION_DEFAULT_PAGE_SIZE = 500;

		/// <summary>
		/// Gets Timeout to wait while util completes execution after client operation was canceled.
		/// </summary>
		public static TimeSpan DefaultServerTimeout => TransferConstants.DefaultServerTimeout;

		/// <summary>
		/// Gets maximum execution time for client operations targeted on a single object(like: upload file from c:\test.txt to server or
		/// enumerate all files located directly on UNC path).
		/// </summary>
		public static TimeSpan DefaultMaximumExecutionTime => TransferConstants.DefaultMaximumExecutionTime;

		/// <summary>
		/// Directory transfers recurse into subfolders by default.
		/// </summary>
		public static bool DefaultDirectoryRecursiveOption => true;

		/// <summary>
		/// File transfers do not recurse by default.
		/// </summary>
		public static bool DefaultFileRecursiveOption => false;

		/// <summary>
		/// Gets the user agent.
		/// </summary>
		/// <remarks>
		/// It can be used in the case when a client needs to identify a DTU on the server.
		/// </remarks>
		public static string UserAgentFormat => "Relativity.TransferAPI/{0}";

        /// <summary>
        /// Key name under which an unsupported error code is stored.
        /// </summary>
        public static string UnsupportedErrorCodeKeyName => "UnsupportedErrorCode";

        /// <summary>
        /// Gets the default path separator.
        /// </summary>
        public static char PathSeparator => AzurePathConstants.PathSeparator;

        /// <summary>
        /// Gets default timeout to wait remaining progress after transfer process has finished for the given period.
        /// </summary>
        public static TimeSpan TransferProgressCompletionGuardTimeout => TimeSpan.FromSeconds(10);
	}
}
