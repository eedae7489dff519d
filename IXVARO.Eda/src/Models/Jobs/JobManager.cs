/*
 * Queues a job for an activity in the case's jobs repository once the validator accepts the
 * activity and parameter; a null parameter is queued as 0.
 */
namespace IXVARO.Eda.Models.Jobs;

using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Repositories;
using IXVARO.EdaData;

internal sealed class JobManager : IJobManager
{
	private readonly IJobsModel _jobsRepository;

	private readonly IJobValidator _jobValidator;

	public JobManager(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, IJobValidator jobValidator)
	{
		_jobValidator = jobValidator;
		_jobsRepository = edaCaseRepositoryFactory.EdaCase.JobsModel;
	}

	public void QueueJob(Activities activity, int? parameter)
	{
		_jobValidator.ValidateForCreation(activity, parameter);

		_jobsRepository.QueueJob(activity, parameter.GetValueOrDefault(), "", 0);
	}
}
