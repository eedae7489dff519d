using CallaRo.Azure.Jobs;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Builder;

namespace CallaRo
{
    using System;

    /// <summary>Provides an simple to mechanisms to create a <see cref="IJobBuilder"/> or use <see cref="IExistingJobBasedBuilder"/></summary>
    /// <example>TransferJobBuilder(authenticationProvider).FromExistingJob(id);</example> 
    /// <example>TransferJobBuilder(authenticationProvider).NewJob();</example> 
    public sealed class TransferJobBuilder
    {
        private readonly IRelativityAuthenticationProvider _authenticationProvider;
        private readonly JobBuilderFactory _jobBuilderFactory;
        /// <summary>
        /// A workspace id of -1 selects the admin workspace; it is used only when the caller gives
        /// no workspace.
        /// </summary>
        private const int _ADMIN_WORKSPACE_ID = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferJobBuilder"/> with a <see cref="IRelativityAuthenticationProvider"/> and defaults the workspaceId to -1 for the admin workspace.
        /// See <see cref="IRelativityAuthenticationProvider"/> to create a basic or oauth2 authentication provider which is required for <see cref="NewJob"/> and <see cref="FromExistingJob"/>
        /// </summary>
        /// <param name="authenticationProvider"> The authentication provider. </param>
        public TransferJobBuilder(IRelativityAuthenticationProvider authenticationProvider) : this(authenticationProvider, _ADMIN_WORKSPACE_ID)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferJobBuilder"/> with a <see cref="IRelativityAuthenticationProvider"/> and a workspaceId. 
        /// See <see cref="IRelativityAuthenticationProvider"/> to create a basic or oauth2 authentication provider which is required for <see cref="NewJob"/>
        /// </summary>
        /// <param name="workspaceId">The workspacedId where the job will be executed. </param>
        /// <param name="authenticationProvider"> The authentication provider. </param>
        /// <example>TransferJobBuilder(authenticationProvider, workspaceId); </example>
        public TransferJobBuilder(IRelativityAuthenticationProvider authenticationProvider, int workspaceId)
        {
            // The workspace id is fixed when the factory is built, so every job from this builder
            // targets that workspace.
            _jobBuilderFactory = new JobBuilderFactory(workspaceId);
            // The provider is stored and not checked here; a null provider is only passed on to
            // the factory on each call.
            _authenticationProvider = authenticationProvider;
        }

        /// <summary>
        /// Creates a new job based on the passed-in guid.
        /// </summary>
        /// <param name="existingJobId">An existing job identifier.</param>
        /// <returns><see cref="IExistingJobBasedBuilder"/></returns>
        public IExistingJobBasedBuilder FromExistingJob(Guid existingJobId)
        {
            // This overload, which takes an id, resumes an existing job instead of creating a new
            // one.
            return _jobBuilderFactory.GetJobCreationStrategy(_authenticationProvider, existingJobId);
        }

        /// <summary>
        /// Creates an new job which will return an <see cref="IJobBuilder"/> to create the new job.
        /// </summary>
        /// <returns><see cref="IJobBuilder"/></returns>
        public IJobBuilder NewJob()
        {
            // Each call asks the factory for a new job builder that uses the same provider and
            // workspace.
            return _jobBuilderFactory.GetJobCreationStrategy(_authenticationProvider);
        }
    }
}
