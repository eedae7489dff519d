using System;

namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// Base interface for issuing tasks based on the size of the dataset provided
	/// </summary>
	/// <typeparam name="D">The base delegate type to use</typeparam>
	public interface IScalingExecutorBase<D>
		where D : Delegate
	{
		/// <summary>
		/// Add a new mapping between the provided target based on N threshold of data captured.
		/// </summary>
		/// <remarks>
		/// This function can be called multiple times to introduce all the mappings, but for a given range
		/// only one target can exist and each subsequent call with the same range will not change the
		/// target for that range. This collection does not support duplicates, the ranges are expected
		/// to be exclusive. The only way to assure this is to call the <see cref="AddExecutionTarget" />
		/// method sequentially as in order as possible to avoid duplicates. The easiest way to ensure
		/// nothing is added incorrectly is to include a range min of 0 as well as a range max of
		/// <see cref="int.MaxValue" /> to be sure the query will be handled somehow (this should allow
		/// flexibility if the mapping fails to find the correct function to target, or how to handle
		/// a value outside the range).
		/// </remarks>
		/// <param name="executionTarget">
		/// What delegate should be used when the number of items falls in between the prior
		/// <see cref="int" /> and provided <paramref name="threshold" />
		/// </param>
		/// <param name="threshold">
		/// The tippy threshold of when the function pointer should be utilized.
		/// </param>
		void AddExecutionTarget(D executionTarget, int threshold = int.MaxValue);
	}
}
