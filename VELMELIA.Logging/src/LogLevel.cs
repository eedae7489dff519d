namespace VELMELIA.Logging
{
	/// <summary>
	/// Levels of the logging facade, from the most severe to the most detailed. A target logs a
	/// message when the message's level is at or above the target's level in severity.
	/// </summary>
	public enum LogLevel
	{
		Fatal,
		Error,
		Warn,
		Info,
		Debug,
		Trace,
		Verbose
	}
}
