/*
 * Obsolete-marked: queues a job with int and object parameters, returning an int, and reads or
 * writes job parameters.
 */
using IXVARO.EdaData;
using System;

namespace IXVARO.Eda.Repositories
{
    [Obsolete("This solely used for TAR review processing")]
    public interface IParameterizedJobsRepository
    {
        IJobParameter GetJobParameters(int jobId);
        int QueueJob(Activities activity, int parameter, object parameterObj);
        void SetJobReponseParameter(IJobParameter jobChanges);
    }
}
