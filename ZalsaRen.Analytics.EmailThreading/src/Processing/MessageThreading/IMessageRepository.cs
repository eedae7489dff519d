/*
 * Declares message storage. Messages are fetched by int id or doc id and listed per subject,
 * either all or distinct, and doc ids map to message ids and back, optionally including
 * attachments. Group id assignments are written in a batch that returns an int, and subjects that
 * appear together come back as string arrays. Three counters count messages. Snapshot members
 * detect, create, roll back and remove a deduplication snapshot, alongside FinishDeduplication.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading
{
    using System.Collections.Generic;

    using ZalsaRen.Analytics.EmailThreading.Objects;
    using ZalsaRen.Analytics.EmailThreading.Processing.Deduplicating;
    using ZalsaRen.Analytics.EmailThreading.Processing.Exporting;

    public interface IMessageRepository
    {
        #region functions

        IEnumerable<string> GetAllDocIds();
        Message GetMessage(int messageId);

        IList<Message> GetDistinctMessagesForSubject(string subject);

        int UpdateGroupIdAssignments(IList<MessageGroupIdAssignment> assignments);

        Message GetMessage(string docid);

        IEnumerable<string> GetSubjectsWithUndedupedMessages();

        IList<Message> GetMessagesForSubject(string subject);

        MessageHeaderInfo GetExportDataForMessage(string docId);

        IDictionary<string, int> GetMessageIds(IEnumerable<string> docId);

        IDictionary<int, string[]> GetDocIdsForOriginalMessages(IEnumerable<int> messageId, bool includeAttachments);

        IEnumerable<string[]> GetSubjectsThatAppearTogether();

        int CountDistinctMessages();

        int CountMessages();

        int CountUnprocessedMessages();

        bool DetectDeduplicationSnapshot();

        void CreateDeduplicationSnapshot();

        void RollbackDeduplicationSnapshot();

        void RemoveDeduplicationSnapshot();

        void FinishDeduplication();

        #endregion functions
    }
}
