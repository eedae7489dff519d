/*
 * Builds a job manager for a given case repository factory, and gives each manager its own new
 * validator.
 */
namespace IXVARO.Eda.Models.Jobs;

using IXVARO.Eda.Repositories;

/// <summary>
/// https://learn.microsoft.com/en-us/aspnet/core/fundamentals/dependency-injection?view=aspnetcore-7.0
/// </summary>
internal class JobManagerFactory : IJobManagerFactory
{
	public IJobManager CreateJobManager(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
	{
		var validator = new JobValidator();

		return new JobManager(edaCaseRepositoryFactory, validator);
	}
}
