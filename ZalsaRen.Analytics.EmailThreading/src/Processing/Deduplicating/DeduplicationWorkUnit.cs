/*
 * Pairs a work unit's id with the messages to deduplicate in it. Units are handed out by the
 * deduplication manager and released back to it. The message sequence is copied into a list once
 * at construction, so later enumerations see the same items and do not re-run a lazy query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRen.Analytics.EmailThreading.Objects;

namespace ZalsaRen.Analytics.EmailThreading.Processing.Deduplicating
{
    public class DeduplicationWorkUnit
    {
        public DeduplicationWorkUnit(string id, IEnumerable<Message> messages)
        {
            if (id == null) throw new ArgumentNullException("id");
            if (messages == null) throw new ArgumentNullException("messages");

            _messages = messages.ToList();
            _id = id;
        }

        public string Id
        {
            get
            {
                return _id;
            }
        }

        public IEnumerable<Message> Messages
        {
            get
            {
                return _messages;
            }
        }

        private readonly string _id;
        private readonly List<Message> _messages;
    }
}
