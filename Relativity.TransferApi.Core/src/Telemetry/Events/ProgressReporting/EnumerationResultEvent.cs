/*
 * Telemetry event summarising an enumeration pass: timing, requested bytes, files and empty
 * directories, plus a histogram of file sizes. The size buckets are folded into five fixed byte
 * ranges and a total count, and each is added as its own dimension.
 */
using System;
using ByteSizeLib;
using Relativity.TransferApi.Core.Enumeration.Dto;
using System.Linq;
using System.Collections.Generic;
using Relativity.TransferApi.Core.Extensions;

namespace Relativity.TransferApi.Core.Telemetry.Events.ProgressReporting
{
	class EnumerationResultEvent : TelemetryItem
	{
		public EnumerationResultEvent(Guid correlationId, DateTime timestamp, EnumerationResult enumeration, IReadOnlyDictionary<SizeBucket, ulong> dataSetBuckets)
			: base(correlationId, timestamp)
		{
			AddDimension("enumeration.start_time", enumeration.StartTime.ToEpoch());
			AddDimension("enumeration.end_time", enumeration.EndTime.ToEpoch());
			// Elapsed time in whole milliseconds; the fraction is dropped by the cast.
			AddDimension("enumeration.duration", (long)enumeration.Elapsed.TotalMilliseconds);
			AddDimension("job.requested_bytes", enumeration.TotalBytesRequested);
			AddDimension("job.requested_count", enumeration.TotalFilesRequested);
			AddDimension("job.empty_directories.requested_count", enumeration.TotalEmptyDirectoriesRequested);
			AddDataSetBucketDimensions(dataSetBuckets);
		}

		private void AddDataSetBucketDimensions(IReadOnlyDictionary<SizeBucket, ulong> dataSetBuckets)
		{
			// Range limits are in binary units: 1 MiB is 1,048,576 bytes and 1 GiB is
			// 1,073,741,824 bytes.
			long _1mb = (long)ByteSize.FromMebiBytes(1).Bytes;
			long _4mb = (long)ByteSize.FromMebiBytes(4).Bytes;
			long _128mb = (long)ByteSize.FromMebiBytes(128).Bytes;
			long _1gb = (long)ByteSize.FromGibiBytes(1).Bytes;
			long _1pb = (long)ByteSize.FromPebiBytes(1).Bytes;

			// A lower limit of -1 lets a bucket starting at 0 bytes pass the inclusive check.
			decimal _0b_1mbRange = GetRangeOccurrence(dataSetBuckets, -1, _1mb);
			decimal _1mb_4mbRange = GetRangeOccurrence(dataSetBuckets, _1mb, _4mb);
			decimal _4mb_128mbRange = GetRangeOccurrence(dataSetBuckets, _4mb, _128mb);
			decimal _128mb_1gbRange = GetRangeOccurrence(dataSetBuckets, _128mb, _1gb);
			decimal _1gb_1pbRange = GetRangeOccurrence(dataSetBuckets, _1gb, _1pb);
			// Counts every bucket, including those that no range covers, so the five range values
			// can add up to less than this total.
			long totalSum = dataSetBuckets.Sum(x => (long)x.Value);

			AddDimension("data_set.fragmentation.0_to_1_mb", _0b_1mbRange);
			AddDimension("data_set.fragmentation.1_mb_to_4_mb", _1mb_4mbRange);
			AddDimension("data_set.fragmentation.4_mb_to_128_mb", _4mb_128mbRange);
			AddDimension("data_set.fragmentation.128_mb_to_1_gb", _128mb_1gbRange);
			AddDimension("data_set.fragmentation.1_gb_to_1_pb", _1gb_1pbRange);
			AddDimension("data_set.total_count", totalSum);
		}

		/// <summary>
		/// Sums the counts of buckets lying wholly inside [from, to], with both ends inclusive; a
		/// bucket from 512 KiB to 2 MiB fits neither the first nor the second range and is counted
		/// in none.
		/// </summary>
		private static decimal GetRangeOccurrence(IReadOnlyDictionary<SizeBucket, ulong> dataSetBuckets, long from, long to)
		{
			return dataSetBuckets
				.Where(x => (long)x.Key.LeftSide >= from && (long)x.Key.RightSide <= to)
				.Sum(x => (decimal)x.Value);		
		}

		public override string Name => "EnumerationResult";
	}
}
