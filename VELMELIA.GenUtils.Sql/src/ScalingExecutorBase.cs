namespace VELMELIA.GenUtils.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A base class for creating scaled execution objects.
    /// </summary>
    /// <typeparam name="D">The delegate type.</typeparam>
    public abstract class ScalingExecutorBase<D> : IScalingExecutorBase<D>
        where D : Delegate
    {
        /// <inheritdoc />
        public void AddExecutionTarget(D executionTarget, int threshold = int.MaxValue)
        {
            // A threshold that already has a target keeps it; the repeat is refused.
            if (this.Executors.Any(e => e.Threshold == threshold))
            {
                throw new DuplicateExecutionTargetException(threshold);
            }

            this.Executors.Add((threshold, executionTarget));
        }

        /// <summary>
        /// Gets the executor.
        /// </summary>
        /// <param name="countOfItems">The count of items.</param>
        /// <returns>The executor.</returns>
        protected (int Threshold, D Method) GetExecutor(int countOfItems)
        {
            // Picks the smallest threshold at or above the count, so thresholds of 10 and 100 with
            // count 50 choose 100; with none large enough, the default tuple has threshold 0.
            return this.Executors.OrderBy(x => x.Threshold).FirstOrDefault(e => countOfItems <= e.Threshold);
        }

        /// <summary>
        /// Entries are not kept sorted, which is why GetExecutor sorts them on each call.
        /// </summary>
        private readonly ICollection<(int Threshold, D Method)> Executors = new List<(int, D)>();
    }
}
