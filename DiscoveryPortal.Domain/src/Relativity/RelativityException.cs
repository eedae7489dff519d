/*
 * Exception for Relativity failures that carries a stack trace chosen when it is constructed,
 * instead of the trace the runtime records when it is thrown.
 */
using System;
using System.Runtime.Serialization;

namespace DiscoveryPortal.Domain.Relativity
{
    [Serializable]
    public class RelativityException : Exception
    {
        private readonly string stackTrace;

        public RelativityException(string message, string stackTrace) : base(message)
        {
            this.stackTrace = stackTrace;
        }

        /// <summary>
        /// Raised by the import jobs themselves; the trace is taken where the exception is made.
        /// </summary>
        public RelativityException(string message) : this(message, Environment.StackTrace)
        {
        }

        protected RelativityException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Returns the stored trace, so an exception built by Create reports where the wrapped
        /// exception was thrown.
        /// </summary>
        public override string StackTrace => stackTrace;

        internal static Exception Create(Exception exception)
        {
            // Copies only the message and trace; the given exception is not kept as
            // InnerException.
            return new RelativityException(exception.Message, exception.StackTrace);
        }
    }
}
