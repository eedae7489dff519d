/*
 * Internal kinds of entry, numbered 0 to 3. Root is the default value.
 */
namespace IXVARO.PstMsgProcessor
{
    internal enum EntryType
    {
        Root,
        Recipient,
        Attachment,
        EmbeddedMessage
    }
}
