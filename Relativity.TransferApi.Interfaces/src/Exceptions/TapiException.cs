/*
 * Abstract base for the transfer exceptions that adds a retry flag and a failure category and
 * serializes the retry flag. ToString is replaced with a recursive formatter that hides any
 * message marked as personal information. Subclasses pick a category by overriding the property or
 * by setting it in a constructor, and pick retryability through the bool overloads.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Relativity.TransferApi.Interfaces.Exceptions
{
	[Serializable]
	public abstract class TapiException : Exception
	{
		/// <summary>
		/// Key checked in Exception.Data at each level of the chain; its presence alone, whatever
		/// value it maps to, triggers redaction.
		/// </summary>
		public const string PERSONAL_INFORMATION_MARKER = "PersonalInformation";
		private const string _REDACTED_MESSAGE = "Message was redacted";

		public bool IsRetryable { get; internal set; }

		/// <summary>
		/// The initializer runs in every constructor, deserialization included, and the category is
		/// not stored, so ClientConfiguration is the fallback.
		/// </summary>
		public virtual FailureCategory FailureCategory { get; protected set; } = FailureCategory.ClientConfiguration;

		protected TapiException()
		{
		}

		protected TapiException(bool isRetryable)
		{
			this.IsRetryable = isRetryable;
		}

		protected TapiException(string message)
			: base(message)
		{
		}

		protected TapiException(bool isRetryable, string message)
			: base(message)
		{
			this.IsRetryable = isRetryable;
		}

		protected TapiException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected TapiException(bool isRetryable, string message, Exception innerException)
			: base(message, innerException)
		{
			this.IsRetryable = isRetryable;
		}

		protected TapiException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// GetBoolean throws when the entry is missing, so this needs data written by
			// GetObjectData below.
			this.IsRetryable = info.GetBoolean(nameof(IsRetryable));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(IsRetryable), this.IsRetryable);
		}

		public override string ToString()
		{
			StringBuilder resultBuilder = new StringBuilder();
			this.FormatToStringLevel(this, resultBuilder);
			return resultBuilder.ToString();
		}

		/// <summary>
		/// Walks the chain depth first: type and message at this level, then the inner exception,
		/// then the end marker and this level's stack trace, giving "Outer: a ---&gt; Inner: b",
		/// inner trace, marker, outer trace.
		/// </summary>
		private void FormatToStringLevel(Exception exception, StringBuilder resultBuilder)
		{
			resultBuilder.Append(exception.GetType());

			// in the case of personal information, we only want to print the exception type
			// without including the message. if there is no personal information and the
			// exception's message is not null, then we want to include the message.
			if (exception.Data.Contains(TapiException.PERSONAL_INFORMATION_MARKER))
			{
				resultBuilder.Append(": ").Append(TapiException._REDACTED_MESSAGE);
			}
			else if (!exception.Data.Contains(TapiException.PERSONAL_INFORMATION_MARKER) && !string.IsNullOrEmpty(exception.Message))
			{
				resultBuilder.Append(": ").Append(exception.Message);
			}

			if (exception.InnerException != null)
			{
				resultBuilder.Append(" ---> ");
				this.FormatToStringLevel(exception.InnerException, resultBuilder);
				if (exception.StackTrace != null)
				{
					resultBuilder.AppendLine().Append("   --- End of inner exception stack trace ---");
				}
			}


			if (exception.StackTrace != null)
			{
				resultBuilder.AppendLine().Append(exception.StackTrace);
			}
		}
	}
}
