/*
 * Declares tracking of case activities: setting an activity's state on or off, and listing pending
 * activities either as they are or grouped into ActivityFamily values. Further members check
 * activity states, check the queue linked to an activity, and report how long ago that queue was
 * checked.
 */
using System;
using System.Collections.Generic;

using IXVARO.EdaData;
using IXVARO.Eda.Models.Management;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IActivityModel
    {
        void VerifyTable();

        void SetActivityState(EdaData.Activities activity, bool state);

        ICollection<EdaData.Activities> PendingActivitiesInCase();

        IEnumerable<ActivityFamily> PendingActivitiesInCaseCondensed();

        int ValidateActivityStates();

        /// <summary>
        /// The agent model is passed in on each call rather than held by the implementation.
        /// </summary>
        int ValidateAssociatedQueueForActivity(EdaData.Activities activity, IEdaAgentModel agents);

        /// <summary>
        /// CondenseActivities groups a sequence of activities into ActivityFamily values, the same
        /// result type as PendingActivitiesInCaseCondensed. InferActivities takes the same input
        /// but returns plain activities.
        /// </summary>
        IEnumerable<ActivityFamily> CondenseActivities(IEnumerable<EdaData.Activities> inputActivities);

        IEnumerable<EdaData.Activities> InferActivities(IEnumerable<EdaData.Activities> inputActivities);

        TimeSpan SinceQueueLastValidated(EdaData.Activities activityId);

        /// <returns>All activities that are either running or queued</returns>
        ICollection<EdaData.Activity> GetAllRunning();

    }
}
