namespace VELMELIA.GenUtils.Sql
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Defines a class for executing methods based on the amount of data being dealt with.
    /// </summary>
    public sealed class ScalingExecutor : ScalingExecutorBase<Action>, IScalingExecutor
    {
        /// <inheritdoc />
        public void Execute(int countOfItems)
        {
            // A default tuple comes back when no threshold covers the count.
            var (threshold, method) = this.GetExecutor(countOfItems);
            // Threshold 0 is the no-match signal, so an executor registered with threshold 0 is
            // treated the same as no match.
            if (threshold == 0)
            {
                throw new NoValidExecutionTargetException(countOfItems);
            }

            method.Invoke();
        }
    }

    /// <summary>
    /// Defines a class for executing methods based on the amount of data being dealt with.
    /// </summary>
    /// <typeparam name="T">The return type for the method.</typeparam>
    public sealed class ScalingExecutor<T> : ScalingExecutorBase<Func<T>>, IScalingExecutor<T>
    {
        /// <inheritdoc />
        public T Execute(int countOfItems)
        {
            // The same selection rule applies: the smallest threshold at or above the count.
            var (threshold, method) = this.GetExecutor(countOfItems);
            // Threshold 0 means nothing matched, so the method delegate is null and must not be
            // invoked.
            if (threshold == 0)
            {
                throw new NoValidExecutionTargetException(countOfItems);
            }

            return method.Invoke();
        }
    }

    /// <summary>
    /// Defines a class for executing methods based on the amount of data being dealt with.
    /// </summary>
    public sealed class ScalingAsyncExecutor : ScalingExecutorBase<Func<Task>>, IScalingAsyncExecutor
    {
        /// <summary>
        /// Executes the default method defined in the <see cref="IScalingExecutorBase{T}" />.
        /// </summary>
        /// <param name="countOfItems">The count of items.</param>
        public async Task ExecuteAsync(int countOfItems)
        {
            // Selection runs synchronously; only the chosen delegate is awaited.
            var (threshold, method) = this.GetExecutor(countOfItems);
            // Throws before awaiting, so the failure shows up on the returned task.
            if (threshold == 0)
            {
                throw new NoValidExecutionTargetException(countOfItems);
            }

            // ConfigureAwait(false) avoids resuming on the caller's synchronization context.
            await method.Invoke().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Defines a class for executing methods based on the amount of data being dealt with.
    /// </summary>
    /// <typeparam name="T">The return type for the method.</typeparam>
    public sealed class ScalingAsyncExecutor<T> : ScalingExecutorBase<Func<Task<T>>>,
                                                  IScalingAsyncExecutor<T>
    {
        /// <summary>
        /// Executes the default method defined in the <see cref="IScalingExecutorBase{T}" />.
        /// </summary>
        /// <param name="countOfItems">The count of items.</param>
        /// <returns>The result of executing the method.</returns>
        public async Task<T> ExecuteAsync(int countOfItems)
        {
            // The same selection and zero-threshold rule as the other executors.
            var (threshold, method) = this.GetExecutor(countOfItems);
            if (threshold == 0)
            {
                throw new NoValidExecutionTargetException(countOfItems);
            }

            // The task result from the chosen delegate is passed back unchanged.
            return await method.Invoke().ConfigureAwait(false);
        }
    }
}
