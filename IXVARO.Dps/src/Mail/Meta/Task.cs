/*
 * Task metadata reported as display fields. Dates appear only when timestamps are requested and
 * the date is set. Numbers appear only when greater than zero, and text only when not blank. The
 * team-task flag appears only when true, and IsTaskCompleted is never reported.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    public class Task : MetaContainerBase
    {
        public string DelegationState { get; set; }
        public string Delegator { get; set; }
        public string Owner { get; set; }
        public string Ownership { get; set; }
        public string Status { get; set; }
        public bool IsTeamTask { get; set; }
        public bool IsTaskCompleted { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime CompletedDate { get; set; }
        public DateTime CommonStartTime { get; set; }
        public DateTime CommonEndTime { get; set; }
        public double PercentComplete { get; set; }
        public long ActualWork { get; set; }
        public long TotalWork { get; set; }
        public string Companies { get; set; }
        public string Priority { get; set; }
        public string TaskType { get; set; }

        /// <summary>
        /// Forwards the timestamp choice and format to the static GetFields.
        /// </summary>
        public override Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = DefaultDateTimeFormat)
        {
            return GetFields(this, includeTimeStamps, dateTimeFormat);
        }

        /// <summary>
        /// Keys are added in a fixed order, so a caller that keeps this order lists them
        /// consistently.
        /// </summary>
        public static Dictionary<string, string> GetFields(Task taskData, bool includeTimeStamps, string dateTimeFormat = DefaultDateTimeFormat)
        {
            var fields = new Dictionary<string, string>();

            if (taskData.IsTeamTask)
            {
                // The fixed text "True" marks a team task; a non-team task adds no entry rather
                // than "False".
                AddIfNotNullOrWhiteSpace(fields, "Team Task", "True");
            }

            if (includeTimeStamps)
            {
                // Each date is formatted with dateTimeFormat; the default "F" gives the full date
                // and long time.
                AddIfDateIsValid(fields, "Start Date", taskData.StartDate, dateTimeFormat);
                AddIfDateIsValid(fields, "Due Date", taskData.DueDate, dateTimeFormat);
                AddIfDateIsValid(fields, "Completed Date", taskData.CompletedDate, dateTimeFormat);
                AddIfDateIsValid(fields, "Common Start Time", taskData.CommonStartTime, dateTimeFormat);
                AddIfDateIsValid(fields, "Common End Time", taskData.CommonEndTime, dateTimeFormat);
            }

            AddIfNotNullOrWhiteSpace(fields, "Type", taskData.TaskType);
            AddIfNotNullOrWhiteSpace(fields, "Status", taskData.Status);
            AddIfNotNullOrWhiteSpace(fields, "Priority", taskData.Priority);

            // "Percent Complete" is written only when it is greater than zero.
            if (taskData.PercentComplete > 0)
            {
                // ToString uses the current culture, so 0.5 may appear as "0.5" or "0,5".
                AddIfNotNullOrWhiteSpace(fields, "Percent Complete", taskData.PercentComplete.ToString());
            }
            // The long overload is used, so zero or negative work is left out.
            AddIfGreaterThanZero(fields, "Total Work", taskData.TotalWork);
            AddIfGreaterThanZero(fields, "Actual Work", taskData.ActualWork);

            AddIfNotNullOrWhiteSpace(fields, "Delegation State", taskData.DelegationState);
            AddIfNotNullOrWhiteSpace(fields, "Delegator", taskData.Delegator);
            AddIfNotNullOrWhiteSpace(fields, "Owner", taskData.Owner);
            AddIfNotNullOrWhiteSpace(fields, "Ownership", taskData.Ownership);

            AddIfNotNullOrWhiteSpace(fields, "Companies", taskData.Companies);

            return fields;
        }

        /// <summary>
        /// Empty strings and MinValue dates mean a new Task reports no fields.
        /// </summary>
        public Task()
        {
            DelegationState = "";
            Delegator = "";
            Ownership = "";
            Owner = "";
            Status = "";
            Companies = "";
            Priority = "";
            TaskType = "";
        }

    }
}
