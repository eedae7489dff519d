using System.Collections.Generic;
using IXVARO.EdaData.Exports;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Data access for the output locations an export writes to, and whether each location has
    /// finished syncing.
    /// </summary>
    public interface IExportLocationRepository
    {
        /// <summary>
        /// Adds a new export location
        /// </summary>
        /// <returns>The id of the added location</returns>
        int AddExportLocation(ExportLocation newLocation);
        int GetExportLocationId(Export export, string fileNameWithoutExtension);
        ICollection<ExportLocation> GetLocationsForExport(int exportId);
        ICollection<ExportLocation> GetPendingLocations(int exportId);

        /// <summary>
        /// Returns the number of locations that are not complete for an export
        /// </summary>
        /// <returns>The count of locations that are not complete</returns>
        int LocationSyncIsComplete(int exportId);
        /// <summary>
        /// Returns the number of rows updated.
        /// </summary>
        int SetLocationIsComplete(int locationId, bool isComplete);
    }
}
