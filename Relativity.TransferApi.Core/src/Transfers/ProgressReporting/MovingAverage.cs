/*
 * Keeps timestamped samples inside a sliding time window and returns their weighted mean, with
 * each weight falling linearly with the sample's age. Each call appends a sample, drops samples
 * older than the window measured from the new sample's time, then aggregates. Samples need to
 * arrive in time order, because pruning only removes from the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal class MovingAverage
	{
		private struct Sample
		{
			public DateTime Time { get; }

			public double Value { get; }

			public Sample(double value, DateTime time)
			{
				Value = value;
				Time = time;
			}
		}

		private readonly TimeSpan _timeWindow;

		private readonly LinkedList<Sample> _samples = new LinkedList<Sample>();

		public MovingAverage(TimeSpan timeWindow)
		{
			_timeWindow = timeWindow;
		}

		public double NextMovingAverage(double value, DateTime time)
		{
			_samples.AddLast(new Sample(value, time));
			RemoveSamplesOutsideTimeWindow(time);
			(double, double) aggregated = _samples.Aggregate<Sample, (double, double)>((0.0, 0.0), delegate((double Numerator, double Denominator) acc, Sample sample)
			{
				double weight = GetWeight(time, sample.Time);
				double numerator = acc.Numerator + sample.Value * weight;
				double denominator = acc.Denominator + weight;
				return (numerator, denominator);
			});
			double weightedSum = aggregated.Item1;
			double totalWeight = aggregated.Item2;
			// A zero total weight, as with a zero-length window, yields 0 instead of a division by
			// zero.
			if (!(totalWeight > 0.0))
			{
				return 0.0;
			}
			return weightedSum / totalWeight;
		}

		private double GetWeight(DateTime currentTime, DateTime sampleTime)
		{
			// Weight is the window minus the age, in minutes. With a 2-minute window, a new value
			// of 10 weighs 2 and a 1-minute-old value of 4 weighs 1, giving (20+4)/3 = 8.
			return (_timeWindow - (currentTime - sampleTime)).TotalMinutes;
		}

		private void RemoveSamplesOutsideTimeWindow(DateTime time)
		{
			// A sample exactly one window old is kept, with weight 0.
			while (time - _samples.First().Time > _timeWindow)
			{
				_samples.RemoveFirst();
			}
		}
	}
}
