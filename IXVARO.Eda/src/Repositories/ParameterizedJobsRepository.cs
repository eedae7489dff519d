using System;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Jobs;
using IXVARO.EdaData;

namespace IXVARO.Eda.Repositories
{
    [Obsolete("This solely used for TAR review processing")]
    internal class ParameterizedJobsRepository : IParameterizedJobsRepository, IJobParameters
    {
        private readonly IJobManager _jobManager;
        private readonly IJobParameters _jobsParameterRepository;

        /// <summary>
        /// jobRepository may be null. Inserts then return -1 and queries return null, but jobs are
        /// still queued.
        /// </summary>
        public ParameterizedJobsRepository(IJobManager jobManager, IJobParameters jobRepository = null)
        {
            _jobManager = jobManager;
            _jobsParameterRepository = jobRepository;
        }

        /// <summary>
        /// Gets the job parameters using the given jobId
        /// </summary>
        /// <param name="jobId">The id of the job parameters to get</param>
        /// <returns>The job parameters with the given id</returns>
        public IJobParameter GetJobParameters(int jobId)
        {
            return QueryJobParameter(jobId);
        }

        /// <summary>
        /// Insert a new job parameter
        /// </summary>
        /// <param name="jobParameterObj">The object to insert</param>
        /// <returns>The job parameter identifier</returns>
        public int InsertJobParameter(IJobParameter jobParameterObj)
        {
            if (_jobsParameterRepository == null)
                return -1;

            return _jobsParameterRepository.InsertJobParameter(jobParameterObj);

        }

        /// <summary>
        /// Queries the database for the job parameter
        /// </summary>
        /// <param name="jobParamId">The id of the job parameters to get</param>
        /// <returns>The job parameters with the given id</returns>
        public JobParameter QueryJobParameter(int jobParamId)
        {
            return _jobsParameterRepository?.QueryJobParameter(jobParamId);
        }

        /// <summary>
        /// Queues the given job data
        /// </summary>
        /// <param name="activity">The activity type</param>
        /// <param name="parameter">The id of the job parameters to use</param>
        /// <param name="parameterObj">The object to use as the job input</param>
        /// <returns>The created job parameter identifier</returns>
        public int QueueJob(Activities activity, int parameter, object parameterObj)
        {
            // A null input is replaced by the boxed int -1, so the job always gets some serialized
            // input and a parameter row can be stored.
            if (parameterObj == null)
                parameterObj = -1;

            var jobsParams = new JobParameter { Input = parameterObj };
            jobsParams.JobParamId = parameter;
            jobsParams.JobState = 0;
            jobsParams.Activity = activity;

            // Parameters are persisted only when serialization produced something. Otherwise Id
            // stays at its default and that value is what gets queued.
            if (jobsParams.SerializedInput.Length > 0)
                jobsParams.Id = PersistJobParameter(jobsParams);

            // Queuing happens after the insert so the job manager receives the stored parameter
            // id. Without a store that id is -1.
            _jobManager.QueueJob(activity, jobsParams.Id);

            return jobsParams.Id;
        }

        /// <summary>
        /// Updates an existing job parameter
        /// </summary>
        /// <param name="param">The job parameter response to be updated from</param>
        public void SetJobReponseParameter(IJobParameter param)
        {
            if (param == null)
                return;

            // Existing parameters only. If the row is missing, or no store was given, the update
            // is skipped.
            if (GetJobParameters(param.Id) == null)
                return;

            // Copies the incoming parameter into a concrete JobParameter before handing it to the
            // store.
            UpdateJobParameter(new JobParameter(param));
        }

        /// <summary>
        /// Updates an existing job parameter
        /// </summary>
        /// <param name="jobParameterObj">The parameter to be updated</param>
        public void UpdateJobParameter(IJobParameter jobParameterObj)
        {
            _jobsParameterRepository?.UpdateJobParameter(jobParameterObj);
        }

        private int PersistJobParameter(JobParameter param)
        {
            return InsertJobParameter(param);
        }
    }
}
