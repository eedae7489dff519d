/*
 * Immutable value linking a message id to the id of its group, which is the id of that group's
 * master message. The deduplication engine builds a list of these per work unit and hands it to
 * the message repository.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Deduplicating
{
    public struct MessageGroupIdAssignment
    {
        public MessageGroupIdAssignment(int messageId, int groupId)
            : this()
        {
            _messageId = messageId;
            _groupId = groupId;
        }

        public int GroupId
        {
            get
            {
                return _groupId;
            }
        }

        public int MessageId
        {
            get
            {
                return _messageId;
            }
        }

        private readonly int _messageId;
        private readonly int _groupId;

    }
}
