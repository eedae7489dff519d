/*
 * Declares reading and replacing the stored default file type filters as a whole collection.
 */
using IXVARO.EdaData.Management;

using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	public interface IEdaDefaultFileTypeFilterRepository
	{
		ICollection<EdaDefaultFileTypeFilter> GetDefaultFilters();
		void SetDefaultFilters(IEnumerable<EdaDefaultFileTypeFilter> defaultFileTypeFilters);
	}
}
