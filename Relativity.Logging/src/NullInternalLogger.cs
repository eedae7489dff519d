/*
 * Implements IInternalLogger with three methods that each ignore their message and options and
 * return at once.
 */
namespace Relativity.Logging
{
	public class NullInternalLogger : IInternalLogger
	{
		public void Write(string message)
		{
			//Intentionally no-op
		}

		public void Write(string message, LoggerOptions options)
		{
			//Intentionally no-op
		}

        public void WriteFromExternal(string message, LoggerOptions options)
        {
			//Intentionally no-op
        }
    }
}
