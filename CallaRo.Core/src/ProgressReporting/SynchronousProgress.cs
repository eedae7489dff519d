using System;
using CallaRo.Core.Extensions;
namespace CallaRo.Core.ProgressReporting
{
    internal class SynchronousProgress<T> : IProgress<T>
    {
        /// <summary>
        /// A handler invoked synchronously for each reported progress value.
        /// </summary>
        private readonly Action<T> _action;

        /// <summary>
        /// Initializes the <see cref="SynchronousProgress{T}"/> with the specified callback.
        /// </summary>
        public SynchronousProgress(Action<T> action)
        {
            // A null callback is rejected here, so Report never has to check for null.
            Extensions.ObjectAssertions.RequireNonNull(action, nameof(action));
            
            _action = action;
        }

        public void Report(T value)
        {
            // The callback runs on the reporting thread before Report returns, unlike Progress<T>,
            // which posts to a captured context; a slow or throwing handler delays or fails the
            // reporter.
            _action.Invoke(value);
        }
    }
}
