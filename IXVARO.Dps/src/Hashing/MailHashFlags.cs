/*
 * Bit set naming email and item fields, grouped by the commented item kinds, with each member on
 * its own bit. Values combine by OR; for example From | Subject | Body = 1 + 4 + 8 = 13. The ulong
 * base is needed because the contact fields reach bit 38 (Company = 2^38).
 */
#region

using System;

#endregion

namespace IXVARO.Dps.Hashing
{
    [Flags]
    public enum MailHashFlags : ulong
    {
        /// <summary>
        /// The zero value: no field is selected.
        /// </summary>
        None = 0ul,
        //Email Object Mask
        From = 1ul,
        To = 2ul,
        Subject = 4ul,
        Body = 8ul,
        Cc = 16ul,
        Bcc = 32ul,
        IntMsgId = 64ul,
        AttNames = 128ul,
        AttContent = 256ul, 
        //Meeting/Appointment Mask
        IsPrivate = 512ul,
        IsAllDayEvent = 1024ul,
        IsRecurring = 2048ul,
        RecurrencePattern = 4096ul,
        Organizer = 8192ul,
        Required = 16384ul,
        Optional = 32768ul,
        Location = 65536ul,
        MeetingStatus = 131072ul,
        //Contact/Group
        Label = 262144ul,
        //Journal
        JournalType = 524288ul,
        JournalTypeDescription = 1048576ul,
        //Task
        IsTeamTask = 2097152ul,
        IsCompleted = 4194304ul,
        TaskDelegator = 8388608ul,
        TaskOwner = 16777216ul,
        TaskStatus = 33554432ul,
        //Contacts
        DisplayName = 67108864ul,
        BusinessAdress = 134217728ul,
        BusinessPhone = 268435456ul,
        BusinessPhone2 = 536870912ul,
        HomeAddress = 1073741824ul,
        /// <summary>
        /// 2^31 already exceeds the signed int range.
        /// </summary>
        CellularPhone = 2147483648ul,
        /// <summary>
        /// 2^32 needs more than 32 bits.
        /// </summary>
        GovernmentId = 4294967296ul,
        CustomerId = 8589934592ul,
        DeparmentName = 17179869184ul,
        ManagerName = 34359738368ul,
        ContactEmailAddress = 68719476736ul,
        ContactEmailAddress2 = 137438953472ul,
        Company = 274877906944ul,

        /// <summary>
        /// Sets all 64 bits, including the ones no named field uses.
        /// </summary>
        All = ulong.MaxValue
    }
}
