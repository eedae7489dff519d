/*
 * Classifies a document as unknown, inclusive, not inclusive or attachment.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing
{
    public enum Inclusiveness
    {
        Unknown,
        Inclusive,
        NotInclusive,
        Attachment
    }
}
