/*
 * Where a message's data is held, numbered 0 to 5. TopLevel is the default value.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum MessageStorageType
    {
        TopLevel,
        NameId,
        Recipient,
        Attachment,
        EmbeddedMessage,
        Unknown
    }
}
