/*
 * Two sealed, serializable exception types that callers can catch separately. Each chains every
 * public constructor down to the message-and-inner form.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda
{
	[Serializable]
	public sealed class ExportException: Exception
	{
		/// <summary>
		/// Passes a null message down, so the base Exception reports its default message text.
		/// </summary>
		public ExportException() : this(null)
		{

		}

		public ExportException(string message) : this(message, null)
		{

		}

		public ExportException(string message, Exception innerException) : base(message, innerException)
		{

		}

        /// <summary>
        /// A private serialization constructor is enough for the sealed type to be rebuilt on
        /// deserialization.
        /// </summary>
        ExportException(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}
	}

    [Serializable]
    public sealed class ExportPrerequisiteException : Exception
    {
        public ExportPrerequisiteException()
            : this(null)
        {

        }

        public ExportPrerequisiteException(string message) : this(message, null)
        {

        }

        public ExportPrerequisiteException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        ExportPrerequisiteException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }



}
