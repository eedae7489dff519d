namespace ZalsaRen.Analytics.NearDuplicate
{
    using System;

    /// <summary>
    /// Provides data for the IndexError event of an index engine.
    /// </summary>
    public class ProcessingErrorEventArgs : EventArgs
    {
        readonly Exception _exception;

        internal ProcessingErrorEventArgs(Exception exception)
        {
            // A null exception is rejected so subscribers can always read Exception.
            if (exception == null) throw new ArgumentNullException("exception");

            _exception = exception;
        }

        /// <summary>
        /// The exception that originated the error.
        /// </summary>
        public Exception Exception { get { return _exception; } }

        /// <summary>
        /// A write/read flag that indicates if indexing should abort.
        /// </summary>
        public bool ShouldAbort { get; set; }
    }
}
