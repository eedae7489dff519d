/*
 * Declares read-only string properties of one input document: id, text, conversation index, parent
 * id and file hash.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing
{
    public interface IDocumentInfo
    {
        #region properties

        string DocId { get; }

        string Text { get; }

        string ConversationIndex { get; }

        string ParentId { get; }

        string FileHash { get; }

        #endregion properties
    }
}
