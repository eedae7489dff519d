namespace VELMELIA.Logging
{
	/// <summary>
	/// Formats and logs a message for a callback given to <see cref="Log"/>; returns the message.
	/// </summary>
	public delegate string FormatMessageHandler(string format, params object[] args);
}
