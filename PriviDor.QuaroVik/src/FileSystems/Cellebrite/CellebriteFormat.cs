/*
 * Lists the model types a Cellebrite report can hold. Each member is numbered from 0 to 22 with no
 * gaps.
 */
namespace PriviDor.QuaroVik.FileSystems.Cellebrite
{
    /// <summary>
    /// Static class defining Cellebrite format constants and enumerations.
    /// </summary>
    public static class CellebriteFormat
    {
        /// <summary>
        /// Model types supported by Cellebrite extraction.
        /// </summary>
        public enum ModelTypes
        {
            /// <summary>
            /// ExtractXmlBlockFromReportXml searches for the member's name, not its number, in the
            /// marker &lt;modelType type="Name"&gt; and names the chunk file Name.xml. Renaming a
            /// member therefore changes which block is found.
            /// </summary>
            AppsUsageLog = 0,
            CalendarEntry = 1,
            Call = 2,
            Chat = 3,
            Contact = 4,
            Cookie = 5,
            DeviceConnectivity = 6,
            DeviceEvent = 7,
            InstalledApplication = 8,
            InstantMessage = 9,
            Journey = 10,
            Location = 11,
            LogEntry = 12,
            Note = 13,
            Password = 14,
            Recording = 15,
            SearchedItem = 16,
            TransferOfFunds = 17,
            UserAccount = 18,
            Voicemail = 19,
            WebBookmark = 20,
            VisitedPage = 21,
            PoweringEvent = 22
        };
    }
}
