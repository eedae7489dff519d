/*
 * Holds shared transfer defaults: logging limits, unit conversion factors, an HTTP connection
 * limit scaled to the processor count, and single lazily built default overwrite, exclusion,
 * custom attribute and retry policies. TransferOptions reads these in its constructor and compares
 * its policies against them by type.
 */
using System;
using System.Threading;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Interfaces
{
	internal static class Constants
	{
		public static readonly TimeSpan DEFAULT_METRICS_BUFFERING_INTERVAL = TimeSpan.FromSeconds(30);
		private const int _DEFAULT_PERFORMANCE_MULTIPLIER = 8;
		public const string HTTP_STATISTICS_MODULE_NAME = "File Transfer HTTP statistics";

		public const uint FAILED_OR_SKIPPED_LOG_COUNT_LIMIT = 10000;
		public const uint LOG_STATISTICS_EVERY_EVENTS_COUNT = 100000;
		/// <summary>
		/// Equals 8 / 1,048,576: it turns bytes into bits and divides by a binary mega. For
		/// example, 1,048,576 bytes gives exactly 8. The factor below uses a decimal mega (10^6)
		/// instead.
		/// </summary>
		public const double BYTE_TO_MEGA_BIT_FACTOR = 0.00000762939453125;
		// This coefficient is used to convert from 'mega'(10^6)bits per second(Mb/s) to bits per second(b/s)
		public const long MEGABITS_TO_BITS_FACTOR = 1000000;

		/// <summary>
		/// Computed once, on first read. ExecutionAndPublication lets only one thread run the
		/// factory, so every caller sees the same value.
		/// </summary>
		private static readonly Lazy<uint> _HTTP_CONNECTION_LIMIT = new Lazy<uint>(GetDefaultHttpConnectionLimit, LazyThreadSafetyMode.ExecutionAndPublication);

		internal static uint MaxHttpConnections => _HTTP_CONNECTION_LIMIT.Value;

		/// <summary>
		/// One shared instance serves every TransferOptions, so the policy must hold no
		/// per-transfer state.
		/// </summary>
		private static readonly Lazy<IFileOverwritingPolicy> _DEFAULT_OVERWRITING_POLICY = new Lazy<IFileOverwritingPolicy>(() => new NeverOverwritePathPolicy(), LazyThreadSafetyMode.ExecutionAndPublication);
		public static IFileOverwritingPolicy DefaultOverwritingPolicy => _DEFAULT_OVERWRITING_POLICY.Value;

		private static readonly Lazy<IFileExclusionPolicy> _DEFAULT_EXCLUSION_POLICY = new Lazy<IFileExclusionPolicy>(() => new NoPathExclusionPolicy(), LazyThreadSafetyMode.ExecutionAndPublication);
		public static IFileExclusionPolicy DefaultExclusionPolicy => _DEFAULT_EXCLUSION_POLICY.Value;

		private static readonly Lazy<ICustomAttributesPolicy> _DEFAULT_CUSTOM_ATTRIBUTES_POLICY = new Lazy<ICustomAttributesPolicy>(() => new NoCustomAttributesPolicy(), LazyThreadSafetyMode.ExecutionAndPublication);
		public static ICustomAttributesPolicy DefaultCustomAttributesPolicy => _DEFAULT_CUSTOM_ATTRIBUTES_POLICY.Value;

		/// <summary>
		/// Means no retry: zero backoff and zero attempts.
		/// </summary>
		private static readonly Lazy<RetryPolicyDefinition> _DEFAULT_RETRY_POLICY = new Lazy<RetryPolicyDefinition>(RetryPolicyDefinition.NoRetryPolicy, LazyThreadSafetyMode.ExecutionAndPublication);
		public static RetryPolicyDefinition DefaultRetryPolicy => _DEFAULT_RETRY_POLICY.Value;

		/// <summary>
		/// For example, 4 logical processors gives 4 * 8 = 32 connections.
		/// </summary>
		private static uint GetDefaultHttpConnectionLimit() => (uint)(Environment.ProcessorCount * _DEFAULT_PERFORMANCE_MULTIPLIER);
	}
}
