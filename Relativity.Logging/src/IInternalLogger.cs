/*
 * Receives message strings, optionally with LoggerOptions; NullInternalLogger implements it by
 * discarding them.
 */
namespace Relativity.Logging
{
	public interface IInternalLogger
	{
		void Write(string message);
		void Write(string message, LoggerOptions options);
		void WriteFromExternal(string message, LoggerOptions options);
	}
}
