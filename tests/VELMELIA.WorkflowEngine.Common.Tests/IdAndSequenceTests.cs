using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.WorkflowEngine.Common;
using Xunit;

namespace VELMELIA.WorkflowEngine.Common.Tests
{
    public class IdAndSequenceTests
    {
        [Fact]
        public void IdsRejectValuesThatWouldCollideWithNoId()
        {
            // Zero and negative values are refused. Constructors throw ArgumentException and casts
            // throw InvalidCastException.
            Assert.Throws<ArgumentException>(() => new TaskId(0));
            Assert.Throws<ArgumentException>(() => new TaskInstanceId(-3));
            Assert.Throws<ArgumentException>(() => new TaskDefinitionId(0));
            Assert.Throws<InvalidCastException>(() => (WorkflowDefinitionId)0);
            Assert.Throws<InvalidCastException>(() => (TaskId)(-1));

            // WorkflowId alone takes 0, which is NoId and the "not a child" marker.
            Assert.Equal(WorkflowId.NoId, new WorkflowId(0));
            Assert.Equal(WorkflowId.NotChildWorkflowId, (WorkflowId)0);
            // WorkflowId accepts 0 but still refuses negatives.
            Assert.Throws<ArgumentException>(() => new WorkflowId(-1));
            Assert.Equal(0, (int)TaskId.NoId);
        }

        [Fact]
        public void DefinitionIdsCompareAcrossStepDefinitionIds()
        {
            var step = new StepDefinitionId(5);
            // IDs of different kinds compare equal to a StepDefinitionId holding the same value.
            Assert.True(new TaskDefinitionId(5) == step);
            Assert.True(new WorkflowDefinitionId(5).Equals((object)step));
            Assert.False(new TaskDefinitionId(6) == step);
            Assert.True(new TaskDefinitionId(int.MaxValue) > new TaskDefinitionId(1));
            // Comparing 1 with int.MaxValue must give exactly -1. A subtraction would overflow
            // here.
            Assert.Equal(-1, new TaskId(1).CompareTo(new TaskId(int.MaxValue)));

            var sorted = new[] { new TaskInstanceId(9), new TaskInstanceId(2), new TaskInstanceId(5) }.OrderBy(x => x).Select(x => (int)x);
            Assert.Equal(new[] { 2, 5, 9 }, sorted);
        }

        [Fact]
        public void StepSequenceArithmeticFloorsAtNotAStep()
        {
            var three = new StepSequence(3);
            // Subtracting past zero floors at NotAStep: 3 - 5 gives NotAStep, while 3 - 1 gives 2.
            Assert.Equal(StepSequence.NotAStep, three - 5);
            Assert.Equal(new StepSequence(2), three - 1);
            var one = new StepSequence(1);
            // Decrementing 1 also lands on NotAStep.
            Assert.Equal(StepSequence.NotAStep, --one);
            // Adding a negative amount throws, whereas subtracting the same amount floors.
            Assert.Throws<ArgumentException>(() => three + (-4));
            Assert.True(three.Equals(3));
            Assert.True(three > 2 && three <= new StepSequence(3));
            Assert.Throws<InvalidCastException>(() => (StepSequence)(-1));
        }

        [Fact]
        public void HistoryComparersMatchOnIdOnly()
        {
            var now = DateTime.UtcNow;
            var failed = new TaskInstanceHistoryData(new TaskInstanceId(4), new TaskId(1), now, now, TaskWorkStatus.Failed, "boom", false, "srv", 11, "Index");
            var retried = new TaskInstanceHistoryData(new TaskInstanceId(4), new TaskId(1), now, now, TaskWorkStatus.Completed, "", true, "srv2", 12, "Index");
            var other = new TaskInstanceHistoryData(new TaskInstanceId(5), new TaskId(1), now, now, TaskWorkStatus.Failed, "boom", false, "srv", 11, "Index");

            // failed and retried share ID 4, so Distinct keeps the first of them and yields IDs 4
            // and 5.
            var distinct = new List<TaskInstanceHistoryData> { failed, retried, other }.Distinct(TaskInstanceHistoryIdComparer.Comparer).ToList();
            Assert.Equal(new[] { 4, 5 }, distinct.Select(x => (int)x.Id));
            // Two nulls are equal, and a null against an item is not.
            Assert.True(TaskInstanceHistoryIdComparer.Comparer.Equals(null, null));
            Assert.False(TaskInstanceHistoryIdComparer.Comparer.Equals(null, other));

            var workflow = new WorkflowHistoryData(new WorkflowId(7), new WorkflowDefinitionId(2), WorkflowId.NoId, StepSequence.NotAStep, "ws", WorkflowStatus.Completed, now, now, 1, null, "", "Import", "");
            Assert.False(WorkflowHistoryIdComparer.Comparer.Equals(workflow, null));
            // The hash is the ID value, so ID 7 hashes to 7.
            Assert.Equal(7, WorkflowHistoryIdComparer.Comparer.GetHashCode(workflow));
        }
    }
}
