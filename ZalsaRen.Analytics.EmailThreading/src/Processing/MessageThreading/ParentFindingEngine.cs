/*
 * Picks a parent message for a given message from a pool, trying rules in a fixed order and
 * returning the first hit. A candidate whose conversation index is a strict prefix of the
 * message's and exactly 10 characters shorter wins at once. Otherwise, candidates sharing the
 * message's 44-character conversation prefix are dropped. The rest are split by whether the
 * message's sender appears among their participants. The checks then run in turn: a close
 * body-to-quotation match among those candidates, the longest conversation-index prefix, shared
 * chains of quoted body ids, and a unigram match against the rest; null if none succeeds.
 */
using ZalsaRen.Analytics.EmailThreading.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRen.Analytics.EmailThreading.Data;
using ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader;

namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreading
{
    public class ParentFindingEngine : IParentFindingEngine
    {
        private readonly INameMatchingEngine _matcher;
        /// <summary>
        /// Value from 0 to 1 that the best similarity score must reach before a similarity-based
        /// selection accepts a candidate.
        /// </summary>
        private readonly double _similarityThreshold;
        /// <summary>
        /// N-gram size passed to TextComparer.Similarity when comparing a candidate body with the
        /// child's quoted body.
        /// </summary>
        private readonly int _gramLength;

        public double SimilarityThreshold => _similarityThreshold;

        public int GramLength => _gramLength;

        public ParentFindingEngine(INameMatchingEngine matcher, double similarityThreshold = 0.95, int gramLength = 1)
        {
            if (matcher == null) throw new ArgumentNullException(nameof(matcher));
            if (similarityThreshold < 0.0 || similarityThreshold > 1.0) throw new ArgumentOutOfRangeException(nameof(similarityThreshold), "Threshold must be between 0 and 1.");
            if (gramLength <= 0) throw new ArgumentOutOfRangeException(nameof(gramLength), "Value must be a positive integer.");

            _matcher = matcher;
            _similarityThreshold = similarityThreshold;
            _gramLength = gramLength;
        }

        public Message FindParent(Message msg, IEnumerable<Message> possibleParents)
        {
            // Materialized because the pool is enumerated by several later steps.
            possibleParents = possibleParents.ToList();
            var rest = new List<Message>();

            var conversationIndexParent = SelectConversationIndexParent(msg, possibleParents);
            if (conversationIndexParent != null)
            {
                // For example, a 54-character message index and a 44-character prefix candidate
                // differ by 10, so the candidate is returned before any filtering.
                if ((msg.ConversationIndex.Length - conversationIndexParent.ConversationIndex.Length) == 10)
                    return conversationIndexParent;
            }

            // For parent finding purposes, skip all items that are from the same conversation.
            possibleParents = RemoveMessagesWithConversationId(
                GetConversationId(msg.ConversationIndex),
                possibleParents);

            // rest receives the filtered messages whose sender and recipients do not include the
            // target's sender; only the Case 4 fallback uses it.
            var parentCandidates = GetParentCandidates(msg, possibleParents, out rest);

            // case where the parent has a quotation but also encapsulates the child completely
            var caseTwoOrThreeParent = SelectCase2OrCase3Parent(msg, parentCandidates);
            if (caseTwoOrThreeParent != null)
                return caseTwoOrThreeParent;

            // remaining case sets after SelectCase2OrCase3Parent() fails:
            // - comes from parent candidates, doesn't have quotation
            // - comes from remaining set, has quotation same as msg's parent
            // - comes from remaining set, has no quotation

            // resolve issue with quotations / duplicated messages from different conversations changing the parent order:
            // check conversationIndexParent
            if (conversationIndexParent != null)
                return conversationIndexParent;

            // Runs on the filtered pool, not just on sender-matching candidates.
            var bottomUpParent = FindParentBottomUp(msg, possibleParents);
            if (bottomUpParent != null)
                return bottomUpParent;

            // right now, BottomUp search is not exact - it can return any message that has one or more lines in common with the target message
            // if there was no result, try case 4
            return SelectCase4Parent(msg, rest);
        }

        /// <summary>
        /// A null conversation id disables filtering, and messages without an index are always
        /// kept.
        /// </summary>
        private static IEnumerable<Message> RemoveMessagesWithConversationId(string conversationId, IEnumerable<Message> possibleParents)
        {
            if (conversationId == null) return possibleParents;

            return possibleParents.Where(p => p.ConversationIndex == null || !p.ConversationIndex.StartsWith(conversationId));
        }

        private static string GetConversationId(string index)
        {
            // Indexes shorter than 44 characters give no conversation id, so nothing is filtered
            // for them.
            if (index == null || index.Length < 44) return null;
            return index.Substring(0, 44);
        }

        private List<Message> GetParentCandidates(Message target, IEnumerable<Message> messagePool, out List<Message> rest)
        {
            var parentCandidates = new List<Message>();
            rest = new List<Message>();
            foreach (var m in messagePool)
            {
                // The copy lets the sender be checked together with the recipients without
                // changing the message's own list.
                var sendersAndRecipients = m.Recipients.ToList();
                sendersAndRecipients.Add(m.From);

                if (_matcher.ListContainsName(sendersAndRecipients, target.From))
                    parentCandidates.Add(m);
                else
                    rest.Add(m);
            }
            return parentCandidates;
        }

        private static Message SelectConversationIndexParent(Message msg, IEnumerable<Message> candidateSet)
        {
            if (string.IsNullOrEmpty(msg.ConversationIndex))
                return null;

            // The prefix test ignores case, and the longest matching index wins; with a
            // 64-character message index and prefix candidates of 44 and 54, the 54 one is chosen.
            return candidateSet
                .Where(c => !string.IsNullOrEmpty(c.ConversationIndex) && c.ConversationIndex.Length < msg.ConversationIndex.Length && msg.ConversationIndex.StartsWith(c.ConversationIndex, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(c => c.ConversationIndex.Length)
                .FirstOrDefault();
        }

        private Message FindParentBottomUp(Message msg, IEnumerable<Message> messageList)
        {
            // Reversed so position 0 holds the oldest quoted body and later positions move toward
            // the message itself.
            var messageBodies = GetBodyList(msg).Reverse().ToArray();
            var messagesWithBodies = messageList.Select(c => new {Message = c, Bodies = GetBodyList(c).Reverse().ToArray()}).ToArray();

            var matching = messagesWithBodies;
            var previous = messagesWithBodies;
            int i = 0;
            // Each pass keeps candidates whose id at position i equals the message's; previous
            // keeps the set from before the last narrowing.
            while (i < messageBodies.Length && matching.Any())
            {
                previous = matching;
                matching = previous.Where(c => i < c.Bodies.Length && c.Bodies[i] == messageBodies[i])
                    .ToArray();
                i++;
            }
            // Fewer than two passes means the oldest body was not shared or the message has a
            // single body, so no parent is chosen. With message chain [A,B,C], X [A,B] and Y
            // [A,D]: pass 0 keeps both, pass 1 keeps X, pass 2 empties, and X is returned.
            if (i <= 1) return null;

            var bestMatch = previous
                .Select(c => c.Message)
                .OrderBy(m => m.Sent)
                .FirstOrDefault();

            return bestMatch;
        }

        /// <summary>
        /// Yields body ids from the message itself down through its chain of quotations, newest
        /// first.
        /// </summary>
        private IEnumerable<int> GetBodyList(Message message)
        {
            while (message != null)
            {
                yield return message.Body.Id;
                message = message.Quotation;
            }
        }

        private Message SelectCase1Parent(Message child, List<Message> parentCandidates)
        {
            if (child.Quotation == null) return null;
            if (parentCandidates == null || parentCandidates.Count == 0) return null;

            var candidateSims = parentCandidates
                .Select(m => new 
                {
                    Message = m,
                    Similarity = TextComparer.Similarity(m.Body.ToString(), child.Quotation.Body.ToString(), GramLength),
                    TimeDiff = Math.Abs((m.Sent - child.Sent).TotalMinutes),
                })
                .OrderByDescending(x => x.Similarity);

            // If the best similarity misses the threshold, the candidate closest in send time is
            // returned instead, so a non-empty list always yields a message.
            var closestCandidate = candidateSims.First();
            if (closestCandidate.Similarity >= SimilarityThreshold) return closestCandidate.Message;

            candidateSims = candidateSims.OrderBy(x => x.TimeDiff);
            return candidateSims.First().Message;
        }

        private Message SelectCase2OrCase3Parent(Message child, List<Message> parentCandidates)
        {
            if (child.Quotation == null) return null;
            if (parentCandidates == null || parentCandidates.Count == 0) return null;

            // Each candidate's own body is scored against the child's directly quoted body using
            // GramLength-sized n-grams.
            var candidateSims = parentCandidates
                .Select(m => new
                {
                    Message = m,
                    Similarity = TextComparer.Similarity(m.Body.ToString(), child.Quotation.Body.ToString(), GramLength),
                })
                .OrderByDescending(x => x.Similarity);

            var closestCandidate = candidateSims.First();
            // A best score below the threshold gives null, which lets FindParent fall through to
            // the later rules.
            if (closestCandidate.Similarity >= SimilarityThreshold) return closestCandidate.Message;

            return null;
        }

        private Message SelectCase4Parent(Message msg, List<Message> candidateSet)
        {
            if (msg.Quotation == null) return null;
            if (candidateSet == null || candidateSet.Count == 0) return null;

            // Only the quoted text is used, not the message's own body.
            var msgUnigrams = ConcatenateQuotes(msg).GetGrams(1);

            var candidateSims = candidateSet
                .Select(m => new
                {
                    Message = m,
                    BodyUnigrams = string.Join(Environment.NewLine, m.GetAllBodies()).GetGrams(1),
                    QuoteUnigrams = ConcatenateQuotes(m).GetGrams(1)
                })
                .Select(mData => new
                {
                    mData.Message,
                    Similarity = Math.Max(
                        TextComparer.Similarity(msgUnigrams, mData.BodyUnigrams)
                        , TextComparer.Similarity(msgUnigrams, mData.QuoteUnigrams))
                })
                .OrderByDescending(x => x.Similarity)
                .ThenBy(x => x.Message.DocID);

            var closestCandidate = candidateSims.First();
            if (closestCandidate.Similarity >= SimilarityThreshold) return closestCandidate.Message;

            return null;
        }

        private string ConcatenateQuotes(Message msg)
        {
            // Lines come from GetQuotes, so the result is empty when the message has no quotation.
            var sb = new System.Text.StringBuilder();
            foreach (var q in GetQuotes(msg))
                sb.AppendLine(q);
            return sb.ToString();
        }

        private IEnumerable<string> GetQuotes(Message msg)
        {
            return GetQuotesHelper(msg.Quotation);
        }

        private static IEnumerable<string> GetQuotesHelper(Message message)
        {
            while (message != null)
            {
                // Walks the chain oldest-last, yielding each quoted body's text.
                yield return message.Body.ToString();
                message = message.Quotation;
            }
        }
    }
}
