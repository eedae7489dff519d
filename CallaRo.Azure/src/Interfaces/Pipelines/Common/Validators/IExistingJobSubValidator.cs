/*
 * Decides from already fetched job details whether the job exists.
 */
using CallaRo.Core.Backend.Responses;

namespace CallaRo.Azure.Interfaces.Pipelines.Common.Validators
{
    internal interface IExistingJobSubValidator
    {
        bool JobAlreadyExists(GetJobDetailsResult jobDetails);
    }
}
