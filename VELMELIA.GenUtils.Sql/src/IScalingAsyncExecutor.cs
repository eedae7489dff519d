using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Sql
{
	/// <summary>
	/// Provides a generic interface for issuing asynchronous tasks based on the size of the dataset provided
	/// </summary>
	public interface IScalingAsyncExecutor : IScalingExecutorBase<System.Func<Task>>
	{
		/// <summary>
		/// Invoke the delegate that was automatically determined by the current size of the dataset on
		/// the provided values
		/// </summary>
		/// <param name="countOfItems">How many items are there in the dataset for consideration</param>
		Task ExecuteAsync(int countOfItems);
	}

	/// <summary>
	/// Provides a generic interface for issuing an asynchronous task based on the size of the dataset provided
	/// </summary>
	/// <typeparam name="T">The value to return from the delegates</typeparam>
	public interface IScalingAsyncExecutor<T> : IScalingExecutorBase<System.Func<Task<T>>>
	{
		/// <summary>
		/// Invoke the delegate that was automatically determined by the current size of the dataset on
		/// the provided values
		/// </summary>
		/// <param name="countOfItems">How many items are there in the dataset for consideration</param>
		/// <returns>the result value of executing the delegate</returns>
		Task<T> ExecuteAsync(int countOfItems);
	}
}
