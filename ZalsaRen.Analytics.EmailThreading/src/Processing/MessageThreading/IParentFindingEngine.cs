/*
 * Declares choosing a parent for a Message from a sequence of candidate messages.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading
{
    using System.Collections.Generic;

    using ZalsaRen.Analytics.EmailThreading.Objects;

    public interface IParentFindingEngine
    {
        #region functions

        Message FindParent(Message msg, IEnumerable<Message> possibleParents);

        #endregion functions
    }
}
