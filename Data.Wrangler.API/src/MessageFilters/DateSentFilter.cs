using System;

using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;

using Data.Wrangler.API.Interfaces.MessageFilters;

namespace Data.Wrangler.API.MessageFilters
{
    /// <summary>
    /// Passes messages whose sent date (PR_CLIENT_SUBMIT_TIME) falls between StartDate and EndDate,
    /// both inclusive. A missing bound is open. Without UseTimeValues only the dates are compared
    /// (the end date counts to the end of its day). Without UseUtc the sent time is compared in
    /// local time. A message with no sent date does not pass.
    /// </summary>
    public class DateSentFilter : IDateSentFilter
    {
        public DateSentFilter(string name)
        {
            Name = name;
        }

        public DateTime? EndDate { get; set; }

        public string Name { get; }

        public DateTime? StartDate { get; set; }

        public bool UseTimeValues { get; set; }

        public bool UseUtc { get; set; }

        public bool ApplyFilter(MapiMessage message)
        {
            return message != null && IsInRange(GetSentTime(message.Properties));
        }

        public bool ApplyFilter(MessageInfo message)
        {
            return message != null && IsInRange(GetSentTime(message.Properties));
        }

        private static DateTime? GetSentTime(MapiPropertyCollection properties)
        {
            if (!properties.ContainsKey(MapiPropertyTag.PR_CLIENT_SUBMIT_TIME))
            {
                return null;
            }

            return properties[MapiPropertyTag.PR_CLIENT_SUBMIT_TIME].GetDateTime();
        }

        private bool IsInRange(DateTime? sentUtc)
        {
            if (sentUtc == null)
            {
                return false;
            }

            var sent = UseUtc ? sentUtc.Value : sentUtc.Value.ToLocalTime();
            if (!UseTimeValues)
            {
                sent = sent.Date;
            }

            if (StartDate != null && sent < (UseTimeValues ? StartDate.Value : StartDate.Value.Date))
            {
                return false;
            }

            if (EndDate != null && sent > (UseTimeValues ? EndDate.Value : EndDate.Value.Date))
            {
                return false;
            }

            return true;
        }
    }
}
