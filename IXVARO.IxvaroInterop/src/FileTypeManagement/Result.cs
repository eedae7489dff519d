/*
 * Carries an exit code and the list of file types keyed by index.
 */
using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.FileTypeManagement
{
	public class Result
	{
		public int ExitCode { get; set; }

		public IList<KeyValuePair<int, FileType>> FileTypes { get; set; }
	}
}
