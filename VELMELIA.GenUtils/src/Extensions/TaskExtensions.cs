using System.Threading.Tasks;

namespace VELMELIA.GenUtils.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Blocks until the task ends and rethrows its own exception rather than an
        /// AggregateException.
        /// </summary>
        public static void RunSync(this Task task) => task.ConfigureAwait(false).GetAwaiter().GetResult();

        public static T RunSync<T>(this Task<T> task) => task.ConfigureAwait(false).GetAwaiter().GetResult();
    }
}
