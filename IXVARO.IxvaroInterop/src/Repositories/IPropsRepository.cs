/*
 * Backing store for case properties, read in bulk and written one at a time.
 */
using System.Collections.Generic;

namespace IXVARO.IxvaroInterop.Repositories
{
	public interface IPropsRepository
	{
		IList<KeyValuePair<string, string>> GetAllProps();

		void Upsert(string name, string value);
	}
}
