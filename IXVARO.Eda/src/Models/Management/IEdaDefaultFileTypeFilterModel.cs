using System.Collections.Generic;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The model interface for the eda current settings view model.
    /// All methods call stored procedures.
    /// </summary>
    public interface IEdaDefaultFileTypeFilterModel
    {
        /// <summary>
        /// Gets the current default filters.
        /// </summary>
        /// <returns>List of file type filters.</returns>
        ICollection<EdaDefaultFileTypeFilter> GetDefaultFilters();

        /// <summary>
        /// Sets the default filters.
        /// </summary>
        /// <param name="defaultFileTypeFilters">The default file type filters.</param>
        void SetDefaultFilters(IEnumerable<EdaDefaultFileTypeFilter> defaultFileTypeFilters);
    }
}
