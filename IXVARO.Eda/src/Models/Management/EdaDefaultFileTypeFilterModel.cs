using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// A default file type filter model. Handles operations on
    /// files types filters.
    /// </summary>
    internal sealed class EdaDefaultFileTypeFilterModel : IEdaDefaultFileTypeFilterModel
    {
        /// <summary>
        /// Held for the life of the model; both operations go straight to this repository.
        /// </summary>
        private readonly IEdaDefaultFileTypeFilterRepository EdaDefaultFileTypeFilterRepo;

        /// <summary>
        /// Creates a new default file type filter model.
        /// </summary>
        /// <param name="edaDefaultFileTypeFilterRepository">The default file type filter repository to use.</param>
        internal EdaDefaultFileTypeFilterModel(IEdaDefaultFileTypeFilterRepository edaDefaultFileTypeFilterRepository)
        {
            // Stored without a null check, so a missing repository shows up only when a filter
            // method is called.
            EdaDefaultFileTypeFilterRepo = edaDefaultFileTypeFilterRepository;
        }

        /// <inheritdoc />
        public ICollection<EdaDefaultFileTypeFilter> GetDefaultFilters()
        {
            return EdaDefaultFileTypeFilterRepo.GetDefaultFilters();
        }

        /// <inheritdoc />
        public void SetDefaultFilters(IEnumerable<EdaDefaultFileTypeFilter> defaultFileTypeFilters)
        {
            // The filters are handed to the repository as given; whether this replaces or merges
            // the stored defaults is up to the repository.
            EdaDefaultFileTypeFilterRepo.SetDefaultFilters(defaultFileTypeFilters);
        }
    }
}
