// Stand-in for the telemetry data contracts: keeps the sum and count of timer samples of one
// bucket until a flush takes their average.
namespace Relativity.Services.DataContracts.DTOs.MetricsCollection
{
	public class TimerAggregator
	{
		private readonly object _lock = new object();
		private double _sum;
		private int _numValues;

		public TimerAggregator(double firstValue)
		{
			_sum = firstValue;
			_numValues = 1;
		}

		public int NumValues
		{
			get
			{
				lock (_lock)
				{
					return _numValues;
				}
			}
		}

		public TimerAggregator Update(double value)
		{
			lock (_lock)
			{
				_sum += value;
				_numValues++;
			}

			return this;
		}

		/// <summary>Returns the average of the samples so far and starts over empty.</summary>
		public double FlushAverage()
		{
			lock (_lock)
			{
				var average = _numValues > 0 ? _sum / _numValues : 0;
				_sum = 0;
				_numValues = 0;
				return average;
			}
		}
	}
}
