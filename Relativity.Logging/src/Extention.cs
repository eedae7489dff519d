using System;
using System.Runtime.CompilerServices;

namespace Relativity.Logging
{
	/// <summary>
	/// The compiler fills in memberName and lineNumber at each call site of Mark. Passing them
	/// explicitly overrides those values.
	/// </summary>
	public static class Extention
	{
        /// <summary>
        /// Adds caller name and line number to all logging calls
        /// </summary>
        /// <param name="logger">Current logger object</param>
        /// <param name="memberName">Name of the calling method</param>
        /// <param name="lineNumber">Line number of the call to the log object</param>
        /// <returns>Logger with additional properties attached</returns>
		public static ILog Mark(this ILog logger, [CallerMemberName] string memberName = null, [CallerLineNumber] Int32 lineNumber = 0)
		{
			// ForContext returns a logger instead of changing this one, so the caller name has to
			// be added to the result of this call. Adding it to the original logger would lose the
			// line number.
			var line = logger.ForContext(Constants.LINE_NUMBER, lineNumber, destructureObjects: false);
			return line.ForContext(Constants.CALLER_NAME, memberName, destructureObjects: false);
		}
	}
}
