/*
 * Exception that keeps a stack trace string given at construction, so Create can rewrap another
 * exception's message and trace.
 */
using System;
using System.Runtime.Serialization;

namespace DiscoveryPortal.Ixvaro;

[Serializable]
public class IxvaroException : Exception
{
	public IxvaroException(string message) : base(message) => stackTrace = string.Empty;
	public IxvaroException(string message, string stackTrace) : base(message) => this.stackTrace = stackTrace;

	protected IxvaroException(SerializationInfo info, StreamingContext context) : base(info, context) { }

	private readonly string stackTrace;
	/// <summary>
	/// Returns the stored string, not the runtime-captured trace, so the serialization constructor
	/// leaves it null.
	/// </summary>
	public override string StackTrace => stackTrace;
	public static Exception Create(Exception exception)
	{
		// Only message and trace are kept.
		return new IxvaroException(exception.Message, exception.StackTrace);
	}
}
