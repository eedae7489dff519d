/*
 * Supplies extra name/value pairs; LoggerOptions holds one as its additional data getter.
 */
using System.Collections.Generic;

namespace Relativity.Logging
{
	public interface IGetAdditionalData
	{
		IEnumerable<KeyValuePair<string, object>> GetAdditionalData();
	}
}
