using CallaRo.Interfaces.Paths;
using System;
using System.Threading.Tasks;

namespace CallaRo.Azure.Transfer.Interfaces;

/// <summary>
/// Supplies the job-specific directory and file locations in storage, both derived from the same
/// job id.
/// </summary>
internal interface IJobBasedPathProvider
{
    /// <summary>
    /// Retrieves the job specific DirectoryPath data transfer location on Azure.
    /// </summary>
    Task<DirectoryPath> GetDirectoryPathAsync(Guid transferJobId);
    
    /// <summary>
    /// Retrieves the job specific FilePath data transfer location on Azure.
    /// </summary>
    Task<FilePath> GetFilePathAsync(Guid transferJobId);
}
