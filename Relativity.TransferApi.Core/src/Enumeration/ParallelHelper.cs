using System;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class ParallelHelper
	{
		/// <summary>
		/// Upper cap on threads for the walk, whatever the processor count.
		/// </summary>
		private const int _MAX_LOCAL_DEGREE_OF_PARALLELISM = 8;

		private const int _MIN_PARALLELISM_DEGREE_FOR_EMPTY_DIRECTORIES_CREATION = 2;

		/// <summary>
		/// Creates a default ParallelOptions.
		/// This method use ProcessorCount to determine max degree of parallelism when it's less than 8,
		/// and retains 8 as max when ProcessorCount is greater.
		/// </summary>
		/// <param name="token">The CancellationToken to use.</param>
		/// <returns>
		/// An instance of ParallelOptions with the specified cancellation token and maximum degree of parallelism.
		/// </returns>
		public static ParallelOptions CreateDefaultOptions(CancellationToken token)
		{
			return new ParallelOptions
			{
				CancellationToken = token,
				MaxDegreeOfParallelism = RangeZeroAndMax(Environment.ProcessorCount)
			};
		}

		/// <summary>
		/// Never below 2 even on a single-core machine; e.g. 1 core gives 2, 4 gives 4, 16 gives 8.
		/// </summary>
		public static int GetMaxDegreeOfParallelismForEmptyDirectoryCreation()
		{
			return Math.Max(_MIN_PARALLELISM_DEGREE_FOR_EMPTY_DIRECTORIES_CREATION,
				RangeZeroAndMax(Environment.ProcessorCount));
		}

		/// <summary>
		/// Only the top is clamped; despite the name, no lower bound is applied here.
		/// </summary>
		private static int RangeZeroAndMax(int value)
		{
			return Math.Min(value, _MAX_LOCAL_DEGREE_OF_PARALLELISM);
		}
	}
}
