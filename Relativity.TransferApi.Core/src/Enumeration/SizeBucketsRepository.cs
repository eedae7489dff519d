/*
 * Counts recorded file sizes per size range in a concurrent table. A new range is created the
 * first time a size falls outside every existing one, and readers get a sorted immutable copy of
 * the counts.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal sealed class SizeBucketsRepository : IBucketsRepository, IBucketsProvider
	{
		/// <summary>
		/// The key is the size range and the value is the number of sizes counted in it.
		/// </summary>
		private readonly ConcurrentDictionary<SizeBucket, ulong> _buckets = new ConcurrentDictionary<SizeBucket, ulong>();

		/// <summary>
		/// Each read builds a new snapshot sorted by SizeBucket's own ordering, so later updates
		/// never change a dictionary already returned.
		/// </summary>
		public IReadOnlyDictionary<SizeBucket, ulong> Buckets => _buckets.ToImmutableSortedDictionary();

		public void Update(ulong size)
		{
			// An existing bucket that accepts the size wins, and the fixed table below is
			// consulted only when none does. Once a bucket exists, its IsInRange decides where
			// boundary sizes land.
			var writingSizeRange = _buckets.Keys.FirstOrDefault(x => x.IsInRange(size)) ?? CalculateSizesRange(size);

			// Starts a new bucket at 1 or adds 1 to an existing count.
			_buckets.AddOrUpdate(writingSizeRange, 1, (_, current) => current += 1);
		}

		/// <summary>
		/// Tests upper limits in ascending order, and the first limit the size does not exceed
		/// wins. The bucket spans from the previous limit up to that limit.
		/// </summary>
		private static SizeBucket CalculateSizesRange(ulong size)
		{
			// Size 0 and every size up to and including 2048 bytes land in the first range, 0 to 2
			// KiB.
			if (size <= 2 * 1024)
			{
				return new SizeBucket(0, 2 * 1024);
			}

			if (size <= 4 * 1024)
			{
				return new SizeBucket(2 * (ulong)(1024), 4 * 1024);
			}

			if (size <= 8 * (ulong)(1024))
			{
				return new SizeBucket(4 * (ulong)(1024), 8 * (ulong)(1024));
			}

			if (size <= 16 * (ulong)(1024))
			{
				return new SizeBucket(8 * (ulong)(1024), 16 * (ulong)(1024));
			}

			if (size <= 32 * (ulong)(1024))
			{
				return new SizeBucket(16 * (ulong)(1024), 32 * (ulong)(1024));
			}

			if (size <= 64 * (ulong)(1024))
			{
				return new SizeBucket(32 * (ulong)(1024), 64 * (ulong)(1024));
			}

			// From 64 KiB the steps alternate between x1.5 and x4/3: 64, 96, 128, 192 and so on up
			// to 1024 KiB. For example, 100,000 bytes is above 98,304 and at most 131,072, so it
			// falls in 96 KiB to 128 KiB.
			if (size <= (ulong)(96 * (ulong)(1024)))
			{
				return new SizeBucket(64 * (ulong)(1024), 96 * (ulong)(1024));
			}

			if (size <= 128 * (ulong)(1024))
			{
				return new SizeBucket(96 * (ulong)(1024), 128 * (ulong)(1024));
			}

			if (size <= (ulong)(192 * (ulong)(1024)))
			{
				return new SizeBucket(128 * (ulong)(1024), 192 * (ulong)(1024));
			}

			if (size <= 256 * (ulong)(1024))
			{
				return new SizeBucket(192 * (ulong)(1024), 256 * (ulong)(1024));
			}

			if (size <= (ulong)(384 * (ulong)(1024)))
			{
				return new SizeBucket(256 * (ulong)(1024), 384 * (ulong)(1024));
			}

			if (size <= 512 * (ulong)(1024))
			{
				return new SizeBucket(384 * (ulong)(1024), 512 * (ulong)(1024));
			}

			if (size <= (ulong)(768 * (ulong)(1024)))
			{
				return new SizeBucket(512 * (ulong)(1024), 768 * (ulong)(1024));
			}

			if (size <= 1024 * (ulong)(1024))
			{
				return new SizeBucket(768 * (ulong)(1024), 1024 * (ulong)(1024));
			}

			// From 1 MiB the limits double again up to 1 GiB. For example, 3,000,000 bytes lies
			// between 2,097,152 and 4,194,304, giving 2 MiB to 4 MiB.
			if (size <= 2 * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(1024 * (ulong)(1024), 2 * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 4 * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(2 * (ulong)(1024) * (ulong)(1024), 4 * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 8 * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(4 * (ulong)(1024) * (ulong)(1024), 8 * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 16 * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(8 * (ulong)(1024) * (ulong)(1024), 16 * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 32L * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(16 * (ulong)(1024) * (ulong)(1024), 32L * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 64L * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(32L * (ulong)(1024) * (ulong)(1024), 64L * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 128L * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(64L * (ulong)(1024) * (ulong)(1024), 128L * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 256L * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(128L * (ulong)(1024) * (ulong)(1024), 256L * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 512L * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(256L * (ulong)(1024) * (ulong)(1024), 512L * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 1024L * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(512L * (ulong)(1024) * (ulong)(1024), 1024L * (ulong)(1024) * (ulong)(1024));
			}

			// Above 1 GiB the ranges widen to 10 GiB, 100 GiB, 1 TiB and 5 TiB.
			if (size <= 10L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(1024L * (ulong)(1024) * (ulong)(1024), 10L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 100L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(10L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024), 100L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 1024L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(100L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024), 1024L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024));
			}

			if (size <= 5L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024) * (ulong)(1024))
			{
				return new SizeBucket(1024L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024), 5L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024) * (ulong)(1024));
			}

			// Every size above 5 TiB shares one open-ended range up to ulong.MaxValue.
			return new SizeBucket(5L * (ulong)(1024) * (ulong)(1024) * (ulong)(1024) * (ulong)(1024), ulong.MaxValue);
		}
	}
}
