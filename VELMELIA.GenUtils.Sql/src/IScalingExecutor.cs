using System;

namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// Provides a generic interface for issuing tasks based on the size of the dataset provided
	/// </summary>
	public interface IScalingExecutor : IScalingExecutorBase<Action>
	{
		/// <summary>
		/// Invoke the delegate that was automatically determined by the current size of the dataset on
		/// the provided values
		/// </summary>
		/// <param name="countOfItems">How many items are there in the dataset for consideration</param>
		void Execute(int countOfItems);
	}

	/// <summary>
	/// Provides a generic interface for issuing tasks based on the size of the dataset provided
	/// </summary>
	/// <typeparam name="T">The value to return from the delegates</typeparam>
	public interface IScalingExecutor<T> : IScalingExecutorBase<Func<T>>
	{
		/// <summary>
		/// Invoke the delegate that was automatically determined by the current size of the dataset on
		/// the provided values
		/// </summary>
		/// <param name="countOfItems">How many items are there in the dataset for consideration</param>
		/// <returns>the result value of executing the delegate</returns>
		T Execute(int countOfItems);
	}
}
