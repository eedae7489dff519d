using System.Threading.Tasks;

namespace CallaRo.Azure.Interfaces.Pipelines.Common.Validators
{
    /// <summary>
    /// Meant to check, before a transfer starts, whether this job id is already registered.
    /// </summary>
    internal interface IExistingJobValidator
    {
        /// <summary>
        /// The asynchronous operation which verifies whenever a Job with the same job id was not already registered
        /// </summary>
        Task<bool> JobAlreadyExistsAsync();
    }
}
