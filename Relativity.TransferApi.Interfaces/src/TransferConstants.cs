using System;

namespace Relativity.TransferApi.Interfaces
{
	internal static class TransferConstants
	{
		private const int _SINGLE_HTTP_REQUEST_TIMEOUT_IN_MINUTES = 20;
		private const double _SAFETY_BUFFER = .5;
		private const double _TIMEOUT_IN_MINUTES = 30;

		public static readonly TimeSpan CREDENTIALS_REFRESH_INTERVAL = TimeSpan.FromMinutes(60);

		public const int NUMBER_OF_ATTEMPTS_TO_OBTAIN_CREDENTIALS = 3;

		/// <summary>
		/// Lower bound applied by the MaximumUploadSpeed and MaximumDownloadSpeed setters. Any
		/// smaller non-null value is raised to this.
		/// </summary>
		public const long MINIMAL_TRANSFER_SPEED = 34;

		private static TimeSpan Offset { get; } = TimeSpan.FromSeconds(10);

		// Must be longer than a single http request, otherwise we will run into a situation in which one part of a multipart upload timed out before completing while the overall upload still proceeds.
		private static TimeSpan TimeoutWithOffset => TimeSpan.FromMinutes(_TIMEOUT_IN_MINUTES).Add(Offset);
		/// <summary>
		/// Evaluates to 30 minutes plus 10 seconds, i.e. 00:30:10. The server, execution and
		/// creation timeouts all share this value.
		/// </summary>
		public static TimeSpan DefaultServerTimeout => TimeoutWithOffset;
		public static TimeSpan DefaultNetworkTimeout => TimeSpan.FromMinutes(3);

		public static TimeSpan DefaultMaximumExecutionTime => TimeoutWithOffset;
		public static TimeSpan DefaultCreationServerTimeout => TimeoutWithOffset;

		/// <summary>
		/// This is 10 seconds shorter than TimeoutWithOffset, so the overall timeouts always
		/// outlast a single request.
		/// </summary>
		public static TimeSpan HttpRequestTimeout => TimeSpan.FromMinutes(_TIMEOUT_IN_MINUTES);
		public static int HttpRequestRetryCount => 2;
	}
}
