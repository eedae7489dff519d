/*
 * Defines the exceptions raised for oilink failures, all deriving from OILinkException, a plain
 * Exception carrying a message and an optional inner exception. OILinkErrorCodeException adds an
 * OILinkSccErr code. The abstract OILinkTimeOutException adds how long the wait ran, and its
 * process, pulse and queue subclasses name which wait expired. Each class pairs the [Serializable]
 * attribute with a protected constructor that rebuilds it from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace OILink
{
    [Serializable]
    public class OILinkErrorCodeException : OILinkException {
        /// <summary>
        /// Read-only after construction; callers read it through getSccErr rather than through a
        /// property.
        /// </summary>
        private readonly OILinkSccErr sccerr;

        /// <summary>
        /// The message-less form sets the code explicitly to UNKNOWN instead of leaving the enum's
        /// default value.
        /// </summary>
        public OILinkErrorCodeException()  {
            sccerr = OILinkSccErr.UNKNOWN;
        }

        /// <summary>
        /// The message goes to the base Exception and the code is stored unchanged.
        /// </summary>
        public OILinkErrorCodeException(string err, OILinkSccErr sccerr) : base(err) { this.sccerr = sccerr; }

        public OILinkSccErr getSccErr() {
            return sccerr;
        }

        protected OILinkErrorCodeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class OILinkException : Exception
    {
        public OILinkException() { }

        public OILinkException(string err) : base(err) { }

        public OILinkException(string err, Exception ex) : base(err, ex) { }

        protected OILinkException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Abstract, so a timeout is thrown as a subclass such as the process, pulse or queue types
    /// below, and a handler can catch this type to treat them alike.
    /// </summary>
    [Serializable]
    public abstract class OILinkTimeOutException : OILinkException
    {
        /// <summary>
        /// Filled by both message constructors with the span the caller measured, so a handler can
        /// report how long the wait lasted before it gave up.
        /// </summary>
        public TimeSpan TimeElapsedBeforeTimeout;

		public OILinkTimeOutException(TimeSpan ts, string err)
			: base(err) {
			this.TimeElapsedBeforeTimeout = ts;
		}

		public OILinkTimeOutException(TimeSpan ts, string err, Exception ex) : base(err, ex) {
			this.TimeElapsedBeforeTimeout = ts;
		}

		protected OILinkTimeOutException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}
    }

    [Serializable]
    public class OILinkProcessTimeOutException : OILinkTimeOutException
    {
        /// <summary>
        /// The message is fixed, and only the elapsed span varies between instances.
        /// </summary>
        public OILinkProcessTimeOutException(TimeSpan ts) : base(ts, "The oilink process timed out") { }

		public OILinkProcessTimeOutException(TimeSpan ts, Exception ex) : base(ts, "The oilink process timed out", ex) { }

		protected OILinkProcessTimeOutException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}
    }

    [Serializable]
    public class OILinkPulseTimeOutException : OILinkTimeOutException
    {
        public OILinkPulseTimeOutException(TimeSpan ts) : base(ts, "The oilink process pulse timed out") { }

		public OILinkPulseTimeOutException(TimeSpan ts, Exception ex) : base(ts, "The oilink process pulse timed out", ex) { }

		protected OILinkPulseTimeOutException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}
    }

    [Serializable]
    public class OILinkQueueTimeOutException : OILinkTimeOutException
    {
        public OILinkQueueTimeOutException(TimeSpan ts) : base(ts, "The oilink process queue timed out") { }

		public OILinkQueueTimeOutException(TimeSpan ts, Exception ex) : base(ts, "The oilink queue timed out", ex) { }

		protected OILinkQueueTimeOutException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}
    }

    [Serializable]
    public class OILinkTerminatedException : OILinkException { //This Exception is thrown whenever the oilink process doesn't have an error but doesn't send the endoutput callback indicating that it saw the end of the document! We would check flag hasEndOutput to determine this.
        /// <summary>
        /// The parameterless form supplies a fixed message, while the other two let the caller
        /// describe the termination.
        /// </summary>
        public OILinkTerminatedException() : base("The oilink process terminated unexpectedly") { }

        public OILinkTerminatedException(string err) : base(err) { }

        public OILinkTerminatedException(string err, Exception ex) : base(err, ex) { }

		protected OILinkTerminatedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
		}
    }
}
