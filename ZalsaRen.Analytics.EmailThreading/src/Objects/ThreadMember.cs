using ZalsaRen.Analytics.EmailThreading.Data;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// Base class for the <see cref="ZalsaRen.Analytics.EmailThreading.Objects.ThreadEmailMember"/> class.
    /// </summary>
    public class ThreadMember
    {
        /// <summary>
        /// The external ID identifying this member.
        /// </summary>
        public string DocId { get; set; }

        /// <summary>
        /// A flag indicating if this member generated a message chunk with unique hash
        /// </summary>
        public bool IsInclusiveMessage { get; set; }

        /// <summary>
        /// A flag indicating if this member generated an attachment chunk with unique hash
        /// </summary>
        public bool IsInclusiveAttach { get; set; }

        /// <summary>
        /// The level off indention of this member in the thread.
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// The zero-based ID of the thread of this member.
        /// </summary>
        public int ThreadId { get; set; }

        /// <summary>
        /// The compound thread index shared by all threads to which this member belongs.
        /// </summary>
        public string ThreadIndex { get; set; }

        /// <summary>
        /// The members sort order within this thread.
        /// </summary>
        public int ThreadSort { get; set; }

        /// <summary>
        /// The number of members in this thread.
        /// </summary>
        public int ThreadSize { get; set; }

        /// <summary>
        ///     Id of member which was deemed to be the parent or null if this member has no parent.
        /// </summary>
        public string ParentId { get; set; }
    }
}
