/*
 * Selects which fields an export contains, as 64-bit flags that combine with bitwise OR.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
    using System;

    [Flags]
    public enum ExportFields: long
    {
        DocId = 1,
        IsMessage = 2,
        MessageId = 4,
        ThreadId = 8,
        ThreadSize = 16,
        ParentId = 32,
        ThreadIndex = 64,
        Inclusive = 128,
        SentDateTime = 256,
        SentDate = 512,
        SentTime = 1024,
        From = 2048,
        To = 4096,
        Cc = 8192,
        Bcc = 16384,
        Subject = 32768,
        Attachments = 65536,
        Conversants = 131072,
        ThreadModifiedDateTime = 262144,
        ThreadModifiedDate = 524288,
        ThreadModifiedTime = 1048576,
        ThreadSort = 2097152,
        LoadName = 4194304,
        InclusiveReason = 8388608,

        /// <summary>
        /// The sum of all 24 single flags, which is 2 to the 24th minus 1.
        /// </summary>
        All = 16777215,
        /// <summary>
        /// Every field except SentDate, SentTime, ThreadModifiedDate and ThreadModifiedTime, so
        /// only the combined date-time fields are included by default.
        /// </summary>
        Default = DocId|IsMessage|MessageId|ThreadId|ThreadSize|ParentId|ThreadIndex|Inclusive|SentDateTime
                |From|To|Cc|Bcc|Subject|Attachments|Conversants|ThreadModifiedDateTime
                |ThreadSort|LoadName
                | InclusiveReason
    }
}
