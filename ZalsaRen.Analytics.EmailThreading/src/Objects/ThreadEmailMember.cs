using System;
using ZalsaRen.Analytics.EmailThreading.Data;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// This class contains information about a specific email and its relative location within the thread.
    /// </summary>
    public class ThreadEmailMember:ThreadMember
    {
        /// <summary>
        /// The subject of the email.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The send date of the email.
        /// </summary>
        public DateTime Sent { get; set; }

        /// <summary>
        /// The person, or people, from whom this email was sent.
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// The zero-based index of the email within the MessageDetails array from which it was generated.
        /// </summary>
        public int MessageId { get; set; }
          
    }
}
