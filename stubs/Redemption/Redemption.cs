// Stand-in for Outlook Redemption (COM library over Outlook's Extended MAPI; needs Outlook and a
// MAPI profile, which this machine does not have). A plain stand-in: RedemptionLoader gives a
// session object, and that session refuses to log on (or to open anything) because no MAPI
// subsystem is present, just as the real library fails on a machine without Outlook. The other
// types are the COM interfaces the callers use; nothing here can produce an instance of them.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Redemption
{
    /// <summary>
    /// Only four save formats are declared here. The library's enum also has plain text (olTXT =
    /// 0), RTF (1) and HTML (5).
    /// </summary>
    public enum rdoSaveAsType { olMSG = 3, olICal = 8, olMSGUnicode = 9, olRFC822 = 1024 }

    public enum rdoAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }

    public enum rdoStoreType { olStoreDefault = 1, olStoreUnicode = 2, olStoreANSI = 3 }

    /// <summary>
    /// Only the deleted-items folder is declared here. The library's enum also lists the other
    /// default folders, such as olFolderInbox = 6.
    /// </summary>
    public enum rdoDefaultFolders { olFolderDeletedItems = 3 }

    /// <summary>
    /// Only two item types are declared here. The library's enum goes on with olContactItem = 2 and
    /// olTaskItem = 3.
    /// </summary>
    public enum rdoItemType { olMailItem = 0, olAppointmentItem = 1 }

    /// <summary>A MAPI property bag; <c>Fields[tag]</c> reads a property by tag or by name.</summary>
    public interface _MAPIProp
    {
        MAPIFields Fields { get; }
    }

    /// <summary>Stands for the indexed <c>Fields</c> property of the COM interfaces.</summary>
    public interface MAPIFields
    {
        object this[object propTag] { get; set; }
    }

    public interface MAPITable
    {
        object Columns { get; set; }
        int RowCount { get; }
        void GoToFirst();
        object GetRow();
    }

    public interface RDOAddressEntry
    {
        string Name { get; }
        string Address { get; }
        string SMTPAddress { get; }
    }

    public interface RDORecipients
    {
        MAPITable MAPITable { get; }
    }

    public interface RDOAttachment : _MAPIProp
    {
        string FileName { get; set; }
        string DisplayName { get; set; }
        rdoAttachmentType Type { get; }
        RDOMail EmbeddedMsg { get; }
        object AsArray { get; }
        bool Hidden { get; }
        object Parent { get; }
        string MimeTag { get; }
        void SaveAsFile(string path);
    }

    public interface RDOAttachments
    {
        int Count { get; }
        RDOAttachment this[object index] { get; }
    }

    public interface IRDOMail : _MAPIProp
    {
        string MessageClass { get; }
        string Subject { get; }
        string Body { get; }
        string HTMLBody { get; }
        int BodyFormat { get; set; }
        string To { get; }
        string CC { get; }
        string BCC { get; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        string SentOnBehalfOfName { get; }
        string SentOnBehalfOfEmailAddress { get; }
        RDOAddressEntry Sender { get; }
        DateTime SentOn { get; }
        bool Sent { get; set; }
        int Size { get; }
        int Sensitivity { get; }
        RDOAttachments Attachments { get; }
        RDORecipients Recipients { get; }
        void Import(string path, object type);
        void SaveAs(string path, object type);
        void Delete();
    }

    public interface RDOMail : IRDOMail { }

    public interface RDORecurrencePattern
    {
        string Description { get; }
    }

    public interface RDOAppointmentItem : RDOMail
    {
        bool AllDayEvent { get; }
        bool IsRecurring { get; }
        string Organizer { get; }
        string RequiredAttendees { get; }
        string OptionalAttendees { get; }
        string Location { get; }
        int MeetingStatus { get; }
        RDORecurrencePattern GetRecurrencePattern();
    }

    public interface RDOMeetingItem : RDOMail
    {
        bool AllDayEvent { get; }
        bool IsRecurring { get; }
        string Location { get; }
        RDOAppointmentItem GetAssociatedAppointment(bool create);
    }

    public interface RDOTaskItem : RDOMail
    {
        bool IsRecurring { get; }
        bool TeamTask { get; }
        bool Complete { get; }
        string Delegator { get; }
        string Owner { get; }
        int Status { get; }
        RDORecurrencePattern GetRecurrencePattern();
    }

    public interface RDOJournalItem : RDOMail
    {
        string Type { get; }
    }

    public interface RDOContactItem : RDOMail
    {
        string FullName { get; }
        string CompanyName { get; }
        string Department { get; }
        string ManagerName { get; }
        string CustomerID { get; }
        string GovernmentIDNumber { get; }
        string Email1Address { get; }
        string Email2Address { get; }
        string BusinessAddressStreet { get; }
        string BusinessAddressCity { get; }
        string BusinessAddressState { get; }
        string BusinessAddressPostalCode { get; }
        string BusinessAddressCountry { get; }
        string BusinessTelephoneNumber { get; }
        string Business2TelephoneNumber { get; }
        string HomeAddressStreet { get; }
        string HomeAddressCity { get; }
        string HomeAddressState { get; }
        string HomeAddressPostalCode { get; }
        string HomeAddressCountry { get; }
        string MobileTelephoneNumber { get; }
    }

    public interface RDOEncryptedMessage : RDOMail
    {
        RDOMail GetDecryptedMessage();
    }

    public interface RDOItems
    {
        RDOMail Add(object type = null);
    }

    public interface RDOFolder
    {
        RDOItems Items { get; }
    }

    public interface RDOStore
    {
        string Name { get; }
        string EntryID { get; }
        void Remove();
    }

    public interface RDOPstStore : RDOStore
    {
        string PstPath { get; }
    }

    public interface RDOStores : IEnumerable
    {
        int Count { get; }
        RDOStore this[object index] { get; }
        RDOPstStore AddPSTStore(string path, object format = null, object displayName = null);
        RDOStore GetStoreFromID(string entryId, object flags = null);
    }

    public interface RDOSession
    {
        bool LoggedOn { get; }
        string ProfileName { get; }
        RDOAddressEntry CurrentUser { get; }
        RDOStores Stores { get; }
        void Logon(object profileName, object password, object showDialog, object newSession, object parentWindowHandle, object noMailbox);
        void Logoff();
        RDOFolder GetDefaultFolder(rdoDefaultFolders folderType);
        RDOMail GetMessageFromMsgFile(string path, object createNew);
        RDOMail GetMessageFromID(string entryId, object entryIdStore, object flags);
    }

    /// <summary>Creates Redemption objects without the COM registration.</summary>
    public static class RedemptionLoader
    {
        public static RDOSession new_RDOSession() => new MapiSession();
    }

    /// <summary>
    /// A session on a machine with no MAPI subsystem: it stays logged off, and every call that
    /// needs MAPI fails as the library does when Outlook is not installed.
    /// </summary>
    internal sealed class MapiSession : RDOSession
    {
        private const int MAPI_E_NOT_INITIALIZED = unchecked((int)0x80040605);

        private static Exception NoMapi() =>
            new COMException("MAPI is not present: Outlook is not installed on this machine, so there is no mail profile to log on to.", MAPI_E_NOT_INITIALIZED);

        public bool LoggedOn => false;
        public string ProfileName => throw NoMapi();
        public RDOAddressEntry CurrentUser => throw NoMapi();
        public RDOStores Stores => throw NoMapi();
        public void Logon(object profileName, object password, object showDialog, object newSession, object parentWindowHandle, object noMailbox) => throw NoMapi();
        public void Logoff() { }
        public RDOFolder GetDefaultFolder(rdoDefaultFolders folderType) => throw NoMapi();
        public RDOMail GetMessageFromMsgFile(string path, object createNew) => throw NoMapi();
        public RDOMail GetMessageFromID(string entryId, object entryIdStore, object flags) => throw NoMapi();
    }
}
