/*
 * Declares storage for message threads held in result sets. A set is created from a name and
 * timestamp, returning its id, filled by InsertThreads and closed by FinishResultSet with a
 * success flag. Further reads return subjects, timestamps, thread members, failed sets, single
 * threads and whether deduplication or threading is required.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader
{
    using System;
    using System.Collections.Generic;

    using ZalsaRen.Analytics.EmailThreading.Objects;

    public interface IThreadRepository
    {
        #region functions

        void InsertThreads(IEnumerable<MessageThread> threads, int resultSet);

        IEnumerable<string> GetSubjects();

        int CreateResultSet(string name, DateTime timestamp);

        void FinishResultSet(int resultSetId, bool success);

        IDictionary<int, DateTime> GetThreadTimeStamps(int resultSet = -1);

        IList<ThreadMember> GetThreadMembers(IEnumerable<string> docIds);

        IEnumerable<int> GetFailedResultSets();

        MessageThread GetThread(int threadId, int resultSet);

        bool GetDeDuplicationRequired();

        bool GetThreadingRequired();

        IList<string> GetThreadMembersForDocuments(IEnumerable<string> docIds);

        #endregion functions
    }
}
