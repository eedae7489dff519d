/*
 * Carries a calendar appointment's organizer, attendee lists, place, times, recurrence and status,
 * and flattens them into a label-to-value dictionary. The instance GetFields override forwards its
 * timestamp flag and format to the static GetFields, which offers one entry per value through the
 * base class helpers. Start and End are offered only when the caller asks for timestamps, and the
 * recurrence entries only when IsRecurring is set.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    public class Appointment : MetaContainerBase
    {
        #region [Properties]

        public bool IsAllDayEvent { get; set; }

        public bool IsRecurring { get; set; }

        /// <summary>
        /// Recurrence pattern expressed as English sentence fragment
        /// </summary>
        public string RecurrencePattern { get; set; }

        public string RecurrenceType { get; set; }

        /// <summary>
        /// AddressEntryItem corresponding to the organizer of the meeting invitation
        /// </summary>
        public AddressEntry Organizer { get; set; }

        /// <summary>
        /// AddressEntryItems corresponding to required meeting attendees, aka recipients
        /// </summary>
        public AddressEntryList Required { get; set; }

        /// <summary>
        /// AddressEntryItems corresponding to optional meeting attendees, aka copy recipients
        /// </summary>
        public AddressEntryList Optional { get; set; }

        /// <summary>
        /// AddressEntryItems corresponding to resources consumed (spaces, projectors, etc.)
        /// </summary>
        public AddressEntryList Resources { get; set; }

        public string Location { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string MeetingStatus { get; set; }

        public string AppointmentType { get; set; }

        #endregion


        #region [Constructors]

        /// <summary>
        /// Creates empty organizer and attendee objects and blanks the strings, so GetFields has
        /// objects to call ToString on. StartTime and EndTime keep their default DateTime, and
        /// IsAllDayEvent is never reported by GetFields.
        /// </summary>
        public Appointment()
        {
            Organizer = new AddressEntry();
            Required = new AddressEntryList();
            Optional = new AddressEntryList();
            Resources = new AddressEntryList();

            RecurrencePattern =
            RecurrenceType =
            Location =
            MeetingStatus =
            AppointmentType = "";
        }

        #endregion


        #region [MetaContainerBase Implementation]

        public override Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = "F")
        {
            return GetFields(this, includeTimeStamps, dateTimeFormat);
        }

        #endregion


        #region [Methods]

        public static Dictionary<string, string> GetFields(Appointment appt, bool includeTimeStamps, string dateTimeFormat = "F")
        {
            var fields = new Dictionary<string, string>();

            // The null-conditional with ?? "" means an organizer or attendee list set to null
            // after construction yields an empty value instead of a NullReferenceException.
            // Otherwise the text comes from that object's ToString.
            AddIfNotNullOrWhiteSpace(fields, "Organizer", appt.Organizer?.ToString() ?? "");
            AddIfNotNullOrWhiteSpace(fields, "Location", appt.Location);

            // dateTimeFormat defaults to "F", the .NET full date and long time pattern, and is
            // used only inside this block.
            if (includeTimeStamps)
            {
                AddIfDateIsValid(fields, "Start", appt.StartTime, dateTimeFormat);
                AddIfDateIsValid(fields, "End", appt.EndTime, dateTimeFormat);
            }

            // RecurrenceType and RecurrencePattern are dropped for a non-recurring appointment
            // even when they hold text.
            if (appt.IsRecurring)
            {
                AddIfNotNullOrWhiteSpace(fields, "Recurrence", appt.RecurrenceType);
                AddIfNotNullOrWhiteSpace(fields, "Recurrence Pattern", appt.RecurrencePattern);
            }

            AddIfNotNullOrWhiteSpace(fields, "Type", appt.AppointmentType);
            AddIfNotNullOrWhiteSpace(fields, "Status", appt.MeetingStatus);
            
            AddIfNotNullOrWhiteSpace(fields, "Required", appt.Required?.ToString() ?? "");
            AddIfNotNullOrWhiteSpace(fields, "Optional", appt.Optional?.ToString() ?? "");
            AddIfNotNullOrWhiteSpace(fields, "Resources", appt.Resources?.ToString() ?? "");
            
            return fields;
        }

        #endregion
    }
}
