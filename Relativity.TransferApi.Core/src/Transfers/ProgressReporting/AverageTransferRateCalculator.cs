/*
 * Converts a byte count and an elapsed time into an average rate in megabits per second. The bytes
 * are measured from a baseline taken from the first event of the supplied progress stream. If that
 * first event is a non-null Statistics event, its BytesTransferred becomes the baseline; otherwise
 * the baseline stays at zero.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Serilog;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal class AverageTransferRateCalculator : IAverageTransferRateCalculator
	{
		private readonly ILogger _logger;

		private long _bytesTransferredPreviously;

		public AverageTransferRateCalculator(IObservable<TransferProgress> previouslyTransferredObservable, ILogger logger)
		{
			// FirstOrDefaultAsync ends the sequence after one element, so a Statistics event that
			// is not first never moves the baseline.
			previouslyTransferredObservable.FirstOrDefaultAsync().Where(NotNullStatistics).Subscribe(delegate(TransferProgress x)
			{
				BytesTransferredPreviously = x.BytesTransferred;
			});
			_logger = logger;
		}

		/// <summary>
		/// The subscription callback writes the baseline and CalculateAverageRate reads it, so both
		/// go through Interlocked to keep the 64-bit value whole.
		/// </summary>
		private long BytesTransferredPreviously
		{
			get
			{
				return Interlocked.Read(ref _bytesTransferredPreviously);
			}
			set
			{
				Interlocked.Exchange(ref _bytesTransferredPreviously, value);
			}
		}

		public double CalculateAverageRate(double elapsedSeconds, long bytesTransferred)
		{
			// Zero elapsed time gives zero rather than a division by zero.
			if (elapsedSeconds == 0.0)
			{
				return 0.0;
			}
			long bytesSinceBaseline = bytesTransferred - BytesTransferredPreviously;
			if (bytesSinceBaseline >= 0)
			{
				return ConvertToMbps(elapsedSeconds, bytesSinceBaseline);
			}
			// A total below the baseline is logged as an error and reported as zero.
			_logger.Error("Unexpected data provided to calculate average rate.");
			return 0.0;
		}

		private static double ConvertToMbps(double elapsedSeconds, double bytes)
		{
			// Worked: 1,048,576 bytes × 7.62939453125E-06 = 8 megabits, which over 4 seconds is 2
			// Mbps.
			double megabitsPerByte = 7.62939453125E-06;
			return bytes * megabitsPerByte / elapsedSeconds;
		}

		private static bool NotNullStatistics(TransferProgress tp)
		{
			return tp != null && tp.Type == TransferProgressType.Statistics;
		}
	}
}
