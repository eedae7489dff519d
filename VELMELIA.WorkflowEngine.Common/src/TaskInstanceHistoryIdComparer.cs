/*
 * Equality comparer treating two TaskInstanceHistoryData as equal when their Ids match, ignoring
 * every other field; one shared instance is exposed through Comparer.
 */
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.Common
{
    public sealed class TaskInstanceHistoryIdComparer : EqualityComparer<TaskInstanceHistoryData>
    {
        public static TaskInstanceHistoryIdComparer Comparer { get; } = new TaskInstanceHistoryIdComparer();

        public override bool Equals(TaskInstanceHistoryData x, TaskInstanceHistoryData y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            // Two nulls are equal; one null is not.
            return x == null || y == null ? false : x.Id == y.Id;
        }

        /// <summary>
        /// Equal Ids cast to equal ints, so this agrees with Equals.
        /// </summary>
        public override int GetHashCode(TaskInstanceHistoryData obj) => (int)obj.Id;
    }
}
