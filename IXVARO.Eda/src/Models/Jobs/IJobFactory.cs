/*
 * A factory builds a job manager from a case repository factory; each manager queues activities
 * with optional parameters.
 */
using IXVARO.EdaData;
using IXVARO.Eda.Repositories;

namespace IXVARO.Eda.Models.Jobs
{
    interface IJobManagerFactory
    {
        IJobManager CreateJobManager(IEdaCaseRepositoryFactory edaCaseRepositoryFactory);
    }

    interface IJobManager
    {
        void QueueJob(Activities activity, int? parameter);
    }
}
