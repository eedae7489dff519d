/*
 * Compares WorkflowHistoryData by Id only, through the shared Comparer instance. Records with the
 * same Id count as equal even when other fields differ.
 */
using System.Collections.Generic;

namespace VELMELIA.WorkflowEngine.Common
{
    public sealed class WorkflowHistoryIdComparer : EqualityComparer<WorkflowHistoryData>
    {
        public static WorkflowHistoryIdComparer Comparer { get; } = new WorkflowHistoryIdComparer();

        public override bool Equals(WorkflowHistoryData x, WorkflowHistoryData y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            else
            {
                // Two nulls are equal; one null is not.
                return x == null || y == null ? false : x.Id == y.Id;
            }
        }

        /// <summary>
        /// Equal Ids give equal hashes, matching Equals.
        /// </summary>
        public override int GetHashCode(WorkflowHistoryData obj) => (int)obj.Id;
    }
}
