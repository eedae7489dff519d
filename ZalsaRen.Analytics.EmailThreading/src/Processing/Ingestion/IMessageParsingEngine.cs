/*
 * Declares parsing a document's id and text into a Message.
 */
using ZalsaRen.Analytics.EmailThreading.Objects;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Ingestion
{
    public interface IMessageParsingEngine
    {
        Message Parse(string docId, string text);
    }
}
