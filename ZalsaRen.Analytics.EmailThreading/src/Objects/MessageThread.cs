using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalsaRen.Analytics.EmailThreading.Data;
using ZalsaRen.Analytics.EmailThreading.Processing;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// A thread is kept as a list of parent-child relationships, where a root is a relationship
    /// whose parent and child are the same message. The tree and the inclusive sets are derived
    /// from it lazily and cached.
    /// </summary>
    public class MessageThread
    {
        private readonly List<ParentChildRelationship> _relationships;
        private ITree<Message> _tree;
        private HashSet<Message> _inclusiveMessages;
        private HashSet<Message> _inclusiveAttachments;
        private HashSet<Message> _messageSet;

        internal IEnumerable<ParentChildRelationship> Relationships => _relationships;

        /// <summary>
        /// This only has meaning when the thread is loaded from or saved to the database
        /// </summary>
        public int Id { get; internal set; }

        public ITree<Message> MessageTree => _tree = _tree ?? GenerateThreadTree();

        public IEnumerable<Message> Messages
        {
            get
            {
                if (_messageSet == null)
                {
                    // When a tree exists, messages come from its date-ordered traversal and are
                    // not cached. Otherwise the set built from the relationships is cached and Add
                    // keeps it current.
                    if (_tree != null)
                    {
                        return _tree.Traversal((x, y) => DateTime.Compare(x.Sent, y.Sent));
                    }

                    _messageSet = new HashSet<Message>(AlmostCertainlyHighlyDuplicativeMessageIterator());
                }

                return _messageSet;
            }
        }

        /// <summary>
        /// Once this set exists it is never recomputed until a cycle resolution clears it. If
        /// MarkInclusiveMessages runs first, FindInclusiveMessages is never used for this thread.
        /// </summary>
        internal IEnumerable<Message> InclusiveMessages => _inclusiveMessages = _inclusiveMessages ?? new HashSet<Message>(FindInclusiveMessages());

        internal IEnumerable<Message> InclusiveAttachments => _inclusiveAttachments = _inclusiveAttachments ?? new HashSet<Message>(FindInclusiveAttachments());

        public DateTime ModificationDate { get; internal set; }

        /// <summary>
        /// Construct a message thread from a query result
        /// </summary>
        internal MessageThread(DateTime modificationDate)
        {
            ModificationDate = modificationDate;
            _relationships = new List<ParentChildRelationship>();
        }

        internal MessageThread(int id)
            : this(DateTime.MinValue)
        {
            Id = id;
        }

        #region PRIVATE

        #region methods
        /// <summary>
        /// Order matters: the child's self-root must go before it gains a parent, and the
        /// relationship must be in the list before the cycle walk can find it.
        /// </summary>
        internal void Add(ParentChildRelationship relation)
        {
            RemoveRootRelationshipIfNecessary(relation.Child);

            _relationships.Add(relation);

            _tree = null; // invalidate tree - it will be rebuilt the next time it's accessed

            if (_messageSet != null)
            {
                _messageSet.Add(relation.Parent);
                _messageSet.Add(relation.Child);
            }

            DetectAndResolveCycles(relation);
        }

        void RemoveRootRelationshipIfNecessary(Message child)
        {
            _relationships.RemoveAll(x => x.Parent == child && x.Child == child);
        }

        /// <summary>
        /// Walks upward from the new relationship through each parent's own parent link. Meeting an
        /// already visited relationship means a cycle, and one link is dropped. Each message may
        /// have at most one non-root parent link, or the walk throws.
        /// </summary>
        void DetectAndResolveCycles(ParentChildRelationship relation)
        {
            var processedRelations = new List<ParentChildRelationship>();
            ParentChildRelationship currentRelation = relation;

            while (currentRelation != null)
            {
                relation = currentRelation;

                // Every relationship visited since the start is passed as a candidate, not only
                // those on the loop itself.
                if (processedRelations.Contains(relation))
                {
                    ResolveCycle(processedRelations);
                    return;
                }

                processedRelations.Add(relation);

                currentRelation = GetNextRelationshipInChain(relation);
            }
        }

        void ResolveCycle(IEnumerable<ParentChildRelationship> chain)
        {
            _relationships.Remove(PickWorst(chain));
            _tree = null;
            _inclusiveMessages = null;
            _inclusiveAttachments = null;
        }

        /// <summary>
        /// Single throws unless exactly one message lacks a parent.
        /// </summary>
        void CreateRootIfNecessary()
        {
            if (!_relationships.Any(x => x.Parent.Equals(x.Child)))
            {
                var root = Messages.Single(x => GetParent(x) == null); // hard assumption for linear threading
                _relationships.Add(new ParentChildRelationship(root, root));
            }
        }

        private ParentChildRelationship GetNextRelationshipInChain(ParentChildRelationship relation)
        {
            // Self-relationships are excluded so the walk stops at a root.
            return _relationships.Where(r => r.Child.Equals(relation.Parent) && !r.Child.Equals(r.Parent)).SingleOrDefault();
        }

        /// <summary>
        /// The link with the lowest inclusion score is removed when that score is unique. On a tie
        /// between the two lowest, the link with the longest child-minus-parent gap goes. For
        /// example, gaps of 2h and 30h remove the 30h link. At least two relationships are
        /// required, or Skip(1).First throws.
        /// </summary>
        private static ParentChildRelationship PickWorst(IEnumerable<ParentChildRelationship> relations)
        {
            if (relations == null)
            {
                throw new ArgumentException("relations");
            }

            // Materialised so both enumerations below see the same relationships.
            relations = relations.ToList();

            var scores = relations.Select(r => new {Relationship = r, Score = ScoreRelationship(r)}).OrderBy(r => r.Score);
            var lowest = scores.First();
            var secondLowest = scores.Skip(1).First();
            if (lowest.Score < secondLowest.Score)
            {
                return lowest.Relationship;
            }

            return
                relations.Select(r => new {Relationship = r, Score = (r.Child.Sent - r.Parent.Sent).TotalHours})
                         .OrderByDescending(r => r.Score)
                         .First()
                         .Relationship;
        }

        private static double ScoreRelationship(ParentChildRelationship r)
        {
            // A child that quotes nothing scores 0 without any text comparison.
            if (r.Child.Quotation == null)
            {
                return 0;
            }

            return TextComparer.Inclusion(r.Parent.ConcatenateAllBodies(), r.Child.ConcatenateAllBodies(), 2);
        }
        #endregion
        #endregion

        /// <summary>
        /// At least one thread must be non-null. Relationships are re-added through Add so cycles
        /// spanning both threads are resolved. The result keeps the parent's modification date when
        /// there is one, and its Id is 0.
        /// </summary>
        internal static MessageThread Merge(MessageThread parentThread, MessageThread childThread)
        {
            var merged = new MessageThread((parentThread ?? childThread).ModificationDate);

            if (parentThread != null)
            {
                foreach (var relationship in parentThread.Relationships)
                {
                    merged.Add(relationship);
                }
            }

            if (childThread != null)
            {
                foreach (var relationship in childThread.Relationships)
                {
                    merged.Add(relationship);
                }
            }
            
            return merged;
        }

        /// <summary>
        /// hard assumption that each thread is linear
        /// </summary>
        public Message GetParent(Message msg)
        {
            // Throws when msg has no GroupID. Parents are found by group, so every message in a
            // group gets the same parent, and root self-relationships never match.
            var groupId = msg.GroupID.Value;

            return Relationships
                .Where(r => r.Child.GroupID.Equals(msg.GroupID) && !r.Parent.GroupID.Equals(msg.GroupID))
                .Select(r => r.Parent)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns more Messages than are actually present if there is more than one root node, this is just
        /// used for display or checking for "relevant" threads, but is not all-encompassing
        /// </summary>
        private IEnumerable<Message> AlmostCertainlyHighlyDuplicativeMessageIterator()
        {
            // Every relationship yields both ends, so messages repeat; the HashSet in Messages
            // removes repeats by DocID.
            foreach (var rel in Relationships)
            {
                yield return rel.Parent;
                yield return rel.Child;
            }
        }

        /// <summary>
        /// Reconstruct the tree based on the relationships 
        /// </summary>
        private ITree<Message> GenerateThreadTree()
        {
            var messages = new HashSet<Message>(Messages);
            // Single throws unless exactly one message lacks a parent.
            var root = messages.Where(x => GetParent(x) == null).Single(); // hard assumption for linear threading
            messages.Remove(root);

            return GenerateThreadTree(root, messages);
        }

        private ITree<Message> GenerateThreadTree(Message root, HashSet<Message> messages)
        {
            // Children are removed from the shared set before recursing so no message is attached
            // twice. Any other parentless message still in the set would make Equals throw here.
            var children = messages.Where(x => GetParent(x).Equals(root)).ToList();

            foreach (var c in children)
            {
                messages.Remove(c);
            }

            var grandchildren = children.Select(x => GenerateThreadTree(x, messages));
            return new Tree<Message>(root, grandchildren);
        }

        private IEnumerable<Message> FindInclusiveMessages()
        {
            return FindInclusiveMessages(MessageTree);
        }

        /// <summary>
        /// find all messages that did not include all text of their transitive children.
        /// </summary>
        /// <returns>
        /// an enumerable list of messages.
        /// will not break cycles; thus it will yield them more than once in what should be an acyclic graph.
        /// Can't add a cycle detection without creating a more complicated bit of code.
        /// </returns>
        private IEnumerable<Message> FindInclusiveMessages(ITree<Message> tree)
        {
            // A leaf has no later reply, so it is always inclusive.
            if (!tree.Children.Any())
            {
                yield return tree.Value;
            }
            // else if this node has another child node that does not completely overlap,
            // return this one too
            else
            {
                // The parent's text includes every body it quotes in turn.
                var childrenQuotedParentText = tree.Value.GetAllBodies();
                var cleanParentParagraphs = childrenQuotedParentText.Select(x => x.CleanText).ToList();
                foreach (var child in tree.Children.OrderByDescending(x => x.Value.Sent))
                {
                    var cleanChildParagraphs = child.Value.GetAllBodies().Select(x => x.CleanText).ToList();
                    var childBodyText = new StringBuilder();
                    childBodyText.AppendLine(string.Join("\n", cleanChildParagraphs));
                    var childBodyTextStr = childBodyText.ToString();

                    // if this parent is not EXACTLY contained in this child
                    bool isNotContained = false;
                    foreach(string _paragraph in cleanParentParagraphs)
                    {
                        // Each line of the parent must appear somewhere in the child's text,
                        // case-insensitively and in any order. Blank lines from splitting "\r\n"
                        // match at index 0 and never fail.
                        var lines = _paragraph.Split('\r', '\n');
                        if(lines.Any(line => childBodyTextStr.IndexOf(line, StringComparison.OrdinalIgnoreCase) < 0))
                        {
                            isNotContained = true;
                            break;
                        }
                    }

                    if (isNotContained)
                    {
                        // A parent can be yielded once per child that does not contain it; the
                        // HashSet in InclusiveMessages removes repeats.
                        yield return tree.Value;
                    }
                    
                    foreach (var msg in FindInclusiveMessages(child))
                    {
                        yield return msg;
                    }
                }
            }
        }

        /// <summary>
        /// find all messages that did not include all attachments of all children in the RELEVANT TREE
        /// </summary>
        /// <returns>
        /// an enumerable list of messages.
        /// will not break cycles; thus it will yield them more than once in what should be an acyclic graph.
        /// Can't add a cycle detection without creating a more complicated bit of code.
        /// </returns>
        private IEnumerable<Message> FindInclusiveAttachments()
        {
            return FindInclusiveAttachments(MessageTree);
        }

        private IEnumerable<Message> FindInclusiveAttachments(ITree<Message> tree)
        {
            if (!tree.Children.Any())
            {
                // AttachmentHashes must be set on every message in the tree or this throws.
                if (tree.Value.AttachmentHashes.Any())
                {
                    yield return tree.Value;
                }
            }
            else
            {
                foreach (var child in tree.Children.OrderByDescending(x => x.Value.Sent))
                {
                    bool shouldYieldTreeValue = false;
                    // Compared as a multiset: each parent hash consumes one matching child hash. A
                    // parent with [a, a] and a child with only [a] yields the parent, and a blank
                    // parent hash always counts as missing.
                    var targetHashes = child.Value.AttachmentHashes.ToList();
                    foreach (var submodelHash in tree.Value.AttachmentHashes)
                    {
                        if (string.IsNullOrWhiteSpace(submodelHash) || !targetHashes.Remove(submodelHash))
                        {
                            shouldYieldTreeValue = true;
                        }

                        if (shouldYieldTreeValue)
                        {
                            break;
                        }
                    }

                    if (shouldYieldTreeValue)
                    {
                        yield return tree.Value;
                    }

                    foreach (var msg in FindInclusiveAttachments(child))
                    {
                        yield return msg;
                    }
                }
            }
        }

        /// <summary>
        /// Adds without running the search; see InclusiveMessages.
        /// </summary>
        public void MarkInclusiveMessages(Message message)
        {
            if (_inclusiveMessages == null)
            {
                _inclusiveMessages = new HashSet<Message>();
            }
            _inclusiveMessages.Add(message);
        }

        public void MarkInclusiveAttachment(Message message)
        {
            if (_inclusiveAttachments == null)
            {
                _inclusiveAttachments = new HashSet<Message>();
            }
            _inclusiveAttachments.Add(message);
        }

        /// <summary>
        /// Get the index of a message in the thread tree. Since the primary attribute of the thread tree is the parent-child relationships,
        /// and each parent can only have one child, it is possible to determine an index using an in-order traversal. This index will serve
        /// as a "group index" to represent the thread a message belongs to - e.g. "1.2.3.4". This also traverses depth-wise (in ascending date order)
        /// - after some basic adjusting of the index, a sort this will quickly and easily produce a chronological order of the thread.
        /// </summary>
        public string GetIndex(Message message)
        {
            return CombineIndexes(GetParentIndex(message), GetSort(message).ToString());
        }

        private string GetParentIndex(Message message)
        {
            var parent = GetParent(message);

            if (parent == null)
            {
                return Id.ToString();
            }

            return GetIndex(parent);
        }

        public static string CombineIndexes(string parentIndex, string suffix)
        {
            // Dots are trimmed on both sides so joins never double the separator: "7.1." and ".3"
            // give "7.1.3".
            return parentIndex.Trim('.') + "." + suffix.Trim('.');
        }

        /// <summary>
        /// 1-based position in the date-ordered traversal, matched by DocID; 0 when the message is
        /// not in the tree. Each call walks the whole tree.
        /// </summary>
        public int GetSort(Message message)
        {
            int sort = 1;
            foreach (var messageInTree in MessageTree.Traversal((x, y) => x.Sent.CompareTo(y.Sent)))
            {
                if (messageInTree.DocID == message.DocID)
                {
                    return sort;
                }

                sort++;
            }

            return 0;
        }
    }
}
