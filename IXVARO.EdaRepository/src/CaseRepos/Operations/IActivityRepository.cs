using IXVARO.EdaData;
using System;
using System.Collections.Generic;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Tracks case activities: whether each one is running, and when its queue was last validated.
    /// </summary>
    public interface IActivityRepository
    {
        /// <summary>
        /// Add a activity... Should probably only be called once or twice when the very first items are loaded in
        /// </summary>
        /// <param name="activity">Name of activity to add.</param>
        void AddActivity(Activities activity);
        /// <summary>
        /// Gets all the activities in the database.
        /// </summary>
        ICollection<Activities> GetAllActivities();

        /// <summary>
        /// Gets every activity item that is running.
        /// </summary>
        /// <returns>All running activities.</returns>
        ICollection<Activity> GetAllRunning();

        /// <summary>
        /// Sets the value of the currently running field on the activity
        /// </summary>
        /// <param name="activity">Activity to change.</param>
        /// <param name="state">New state.</param>
        void SetActivityState(Activities activity, bool state);

        /// <summary>
        /// Gets the time since the queue was last validated
        /// </summary>
        /// <param name="activityId">ID of activity to get the time</param>
        /// <returns>A timespan of how long it has been</returns>
        TimeSpan SinceQueueLastValidated(Activities activityId);

        /// <summary>
        /// Updates the validation time
        /// </summary>
        /// <param name="activityId">ID of activity to update.</param>
        void UpdateQueueLastValidated(Activities activityId);
    }
}
