using IXVARO.PstMsgProcessor.Output;
using System;
using System.Text;

namespace IXVARO.PstMsgProcessor.Output
{
    /// <summary>
    /// Meeting details of an item. The constructor gives every field an "unset" value, and IsDirty
    /// tests against these values.
    /// </summary>
    public class Appointment
    {
        /// <summary>
        /// Constructs a new Appointment object.
        /// </summary>
        public Appointment()
        {
            Organizer = new Sender();
            Required = new RecipientList();
            Optional = new RecipientList();
            Resources = new RecipientList();
            RecurrencePattern = string.Empty;
            RecurrenceType = RecurrenceType.None;
            Location = string.Empty;
            // -1 marks the status as unset. IsDirty ignores it, and it is shown as "NonMeeting".
            MeetingStatus = -1;
            // DateTime.MinValue is the unset marker that IsDirty checks for both StartTime and
            // EndTime.
            StartTime = DateTime.MinValue;
            // Time zones stay null until assigned. ToString never prints them.
            StartTimeZone = null;
            EndTime = DateTime.MinValue;
            EndTimeZone = null;
        }

        /// <summary>
        /// The length of time in minutes of the event
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// The scheduled ending time of the event
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// The appointment timezone definition for the EndTime of the appointment
        /// </summary>
        public AppointmentTimeZone EndTimeZone { get; set; }

        /// <summary>
        /// Indicates whether the appointment is to last all day or not
        /// </summary>
        public bool IsAllDayEvent { get; set; }

        public bool IsRecurring { get; set; }

        /// <summary>
        /// The location of the meeting described by the appointment
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// A bit flag indicating the status of the desired meeting
        /// </summary>
        public int MeetingStatus { get; set; }

        /// <summary>
        /// A string value indicating the status of the desired meeting
        /// </summary>
        public string MeetingStatusString => GetMeetingStatusString(MeetingStatus);

        /// <summary>
        /// A collection of optional recipients for this meeting
        /// </summary>
        public RecipientList Optional { get; set; }

        /// <summary>
        /// The organizer of the meeting
        /// </summary>
        public Sender Organizer { get; set; }

        /// <summary>
        /// Prints properties on iterable entities within this appointment, such as recipients of the meeting (Required, Optional, Resources)
        /// </summary>
        public bool PrintProperties { get; set; }

        public string RecurrencePattern { get; set; }

        public RecurrenceType RecurrenceType { get; set; }

        /// <summary>
        /// A collection of the required recipients for this meeting
        /// </summary>
        public RecipientList Required { get; set; }

        /// <summary>
        /// A collection of the resources that will be needed for this meeting
        /// </summary>
        public RecipientList Resources { get; set; }

        /// <summary>
        /// The scheduled starting time of the event
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// The appointment timezone definition for the StartTime of the appointment
        /// </summary>
        public AppointmentTimeZone StartTimeZone { get; set; }

        /// <summary>
        /// Outputs the appointment and all of its properties into a string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This must run before formatting, because the interpolated lists below call their own
            // ToString, which reads this flag.
            Required.PrintProperties = PrintProperties;
            Optional.PrintProperties = PrintProperties;
            Resources.PrintProperties = PrintProperties;

            var sb = new StringBuilder();
            sb.AppendLine("Organizer:");
            sb.AppendLine(Organizer.ToString());
            sb.AppendLine($"Required:\t{Required}");
            sb.AppendLine($"Optional:\t{Optional}");
            sb.AppendLine($"Resources:\t{Resources}");

            sb.AppendLine($"StartTime:\t{StartTime}");
            sb.AppendLine($"EndTime:\t{EndTime}");
            sb.AppendLine($"Duration:\t{Duration} minutes");
            sb.AppendLine("Location:\t" + Location);
            sb.AppendLine("MeetingStatus:\t" + GetMeetingStatusString(MeetingStatus));
            sb.AppendLine($"IsRecurring:\t{IsRecurring}");

            // The recurrence fields are printed only for recurring items.
            if (IsRecurring)
            {
                sb.AppendLine($"RecurrenceType:\t{RecurrenceType}");
                sb.AppendLine("RecurrencePattern:\t" + RecurrencePattern);
            }

            sb.AppendLine($"IsAllDayEvent:\t{IsAllDayEvent}");

            return sb.ToString();
        }

        /// <summary>
        /// True once any field checked here differs from its constructor default. IsRecurring,
        /// IsAllDayEvent, the recurrence fields and the time zones are not checked.
        /// </summary>
        public bool IsDirty()
        {
            return StartTime != DateTime.MinValue || EndTime != DateTime.MinValue || Organizer.IsDirty || Required.Count > 0 || Optional.Count > 0 || Resources.Count > 0 || Duration > 0 || !string.IsNullOrEmpty(Location) || MeetingStatus != -1;
        }

        /// <summary>
        /// Converts a meeting status value to the corresponding string definition
        /// </summary>
        /// <param name="statusValue">the meeting status value as specified by the MAPI protocol</param>
        /// <returns>a text definition of the supplied meeting status</returns>
        private static string GetMeetingStatusString(int statusValue)
        {
            var ret = "NonMeeting";

            // Only -1 is special. Any other negative value goes through the bit tests; for
            // example, -2 has bits 2 and 4 set and gives "Canceled".
            if (statusValue == -1)
            {
                return ret;
            }

            // Each later test overwrites the earlier result, so the highest of bits 4, 2 and 1
            // wins. 3 gives "Received", 5 and 7 give "Canceled", and 0 or 8 stays "NonMeeting".
            if ((statusValue & 1) == 1)
            {
                ret = "Meeting";
            }

            if ((statusValue & 2) == 2)
            {
                ret = "Received";
            }

            if ((statusValue & 4) == 4)
            {
                ret = "Canceled";
            }

            return ret;
        }
    }
}
