/*
 * A serializable exception that records a lock file name and the lock holder, and builds its
 * message from the holder.
 */
using System;


namespace IXVARO.Eda
{
    [Serializable]
    public class IndexLockedException : Exception
    {
        /// <summary>
        /// Both values are stored as given, and only lockedBy appears in the message.
        /// </summary>
        public IndexLockedException(string lockFileName, string lockedBy)
            : base(string.Format("Index is currently locked for updating by {0}", lockedBy))
        {
            LockFileName = lockFileName;
            LockedBy = lockedBy;
        }

        protected IndexLockedException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
        
        public string LockedBy { get; set; }
        public string LockFileName { get; set; }
    }
}
