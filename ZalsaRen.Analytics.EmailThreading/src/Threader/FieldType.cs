/*
 * Names message fields as bit flags; Unknown occupies bits 24 to 27.
 */
namespace Threader
{
    using System;

    [Flags]
    public enum FieldType : uint
    {
        None = 0, Sender = 1, Recipient = 2, Copyee = 4, BlindCopyee = 8, Date = 0x10, Subject = 0x20, 
        Attachment = 0x40, ReplyTo = 128, Unknown = 0xf000000
    }
}
