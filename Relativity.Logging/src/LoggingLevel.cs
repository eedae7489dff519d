/*
 * Severity levels ordered from Verbose 0 to Fatal 5, matching ILog's methods.
 */
namespace Relativity.Logging
{
	public enum LoggingLevel
	{
        Verbose = 0,
        Debug = 1,
		Information = 2,
		Warning = 3,
		Error = 4,
		Fatal = 5
	}
}
