/*
 * Holds a task's dates, work figures, completion, ownership and status. It uses reflection over
 * its own public properties both to test whether anything is set and to print it. Each kind of
 * property has an unset marker: DateTime.MinValue for dates, zero for work and percent, false for
 * flags, a null or empty list for companies, and empty strings for text. Both methods switch on
 * property names through nameof, so a rename stays in step. A newly added property falls to the
 * default case and is handled as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IXVARO.PstMsgProcessor.Output
{
    public class Task
    {
        public Task()
        {
            Companies = new List<string>();
            Delegator = string.Empty;
            Owner = string.Empty;
            DelegationState = TaskState.NotAssigned;
            Ownership = TaskOwnership.NotAssigned;
            DelegationState = TaskState.Unknown;
            Status = TaskStatus.NotStarted;
            CommonStartTime = DateTime.MinValue;
            CommonEndTime = DateTime.MinValue;
            CompletedDate = DateTime.MinValue;
            DueDate = DateTime.MinValue;
            StartDate = DateTime.MinValue;
        }

        public long ActualWork { get; set; }
        public DateTime CommonEndTime { get; set; }
        public DateTime CommonStartTime { get; set; }
        /// <summary>
        /// This list has a setter, so it may be replaced with null; both methods below check for
        /// that.
        /// </summary>
        public List<string> Companies { get; set; }
        public DateTime CompletedDate { get; set; }
        public TaskState DelegationState { get; set; }
        public string Delegator { get; set; }
        public DateTime DueDate { get; set; }
        public bool IsTaskCompleted { get; set; }
        public bool IsTeamTask { get; set; }
        public string Owner { get; set; }
        public TaskOwnership Ownership { get; set; }
        public double PercentComplete { get; set; }
        public DateTime StartDate { get; set; }
        public TaskStatus Status { get; set; }
        public long TotalWork { get; set; }

        /// <summary>
        /// Returns true as soon as any property leaves its unset marker. The three enum properties
        /// are ignored, so a task whose only change is its Status still counts as empty.
        /// </summary>
        public bool IsDirty()
        {
            foreach (PropertyInfo pi in typeof(Task).GetProperties())
            {
                switch (pi.Name)
                {
                    case nameof(Ownership):
                    case nameof(DelegationState):
                    case nameof(Status):
                        break;

                    case nameof(Companies):
                        if (Companies != null && Companies.Any())
                        {
                            return true;
                        }

                        break;

                    case nameof(StartDate):
                    case nameof(CommonStartTime):
                    case nameof(CommonEndTime):
                    case nameof(CompletedDate):
                    case nameof(DueDate):
                        // The unboxing cast must match the declared type exactly. If one of these
                        // properties changes to another type, this line throws
                        // InvalidCastException at run time.
                        if ((DateTime)pi.GetValue(this) != DateTime.MinValue)
                        {
                            return true;
                        }

                        break;

                    case nameof(TotalWork):
                    case nameof(ActualWork):
                        if ((long)pi.GetValue(this) != 0)
                        {
                            return true;
                        }

                        break;

                    case nameof(PercentComplete):
                        // The comparison is exact, so any nonzero value, even 0.001, counts as
                        // set.
                        if (!((double)pi.GetValue(this)).Equals(0.0))
                        {
                            return true;
                        }

                        break;

                    case nameof(IsTaskCompleted):
                    case nameof(IsTeamTask):
                        if ((bool)pi.GetValue(this))
                        {
                            return true;
                        }

                        break;

                    default:
                        // Delegator and Owner land here and count when non-empty. A property added
                        // later also lands here unless it gets its own case; a new int property
                        // would then count as set even at 0, since "0" is a non-empty string.
                        if (!string.IsNullOrEmpty(pi.GetValue(this)?.ToString()))
                        {
                            return true;
                        }

                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends a "Name:\tvalue" line for each property that passes its case. The order is
        /// whatever reflection returns, which .NET does not guarantee to be declaration order.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (PropertyInfo pi in typeof(Task).GetProperties())
            {
                bool include = false;

                switch (pi.Name)
                {
                    case nameof(Companies):
                        if (Companies == null || !Companies.Any())
                        {
                            break;
                        }

                        // Companies writes its own joined line and leaves include false, because
                        // the generic line would show the list's type name. A list of "A" and "B"
                        // prints as "Companies:\tA; B".
                        sb.AppendLine("Companies:\t" + string.Join("; ", Companies));
                        break;

                    case nameof(StartDate):
                    case nameof(CommonStartTime):
                    case nameof(CommonEndTime):
                    case nameof(CompletedDate):
                    case nameof(DueDate):
                        if ((DateTime)pi.GetValue(this) == DateTime.MinValue)
                        {
                            break;
                        }

                        include = true;
                        break;

                    case nameof(TotalWork):
                    case nameof(ActualWork):
                        if ((long)pi.GetValue(this) == 0)
                        {
                            break;
                        }

                        include = true;
                        break;

                    case nameof(PercentComplete):
                        if (((double)pi.GetValue(this)).Equals(0.0))
                        {
                            break;
                        }

                        include = true;
                        break;

                    case nameof(IsTaskCompleted):
                    case nameof(IsTeamTask):
                        if (!(bool)pi.GetValue(this))
                        {
                            break;
                        }

                        include = true;
                        break;

                    case nameof(Ownership):
                    case nameof(DelegationState):
                    case nameof(Status):
                        // The enums always print, even at their constructor values, whereas
                        // IsDirty ignores them.
                        include = true;
                        break;

                    default:
                        if (!string.IsNullOrEmpty(pi.GetValue(this)?.ToString()))
                        {
                            include = true;
                        }

                        break;
                }

                if (include)
                {
                    // Values format through their own ToString, so dates follow the current
                    // culture.
                    sb.AppendLine(($"{pi.Name}:\t{pi.GetValue(this)}"));
                }
            }

            return sb.ToString();
        }
    }
}
