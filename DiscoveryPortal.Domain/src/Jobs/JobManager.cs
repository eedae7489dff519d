/*
 * Runs the lifecycle of jobs: it creates a job definition with its configuration and credentials,
 * changes job status, deletes jobs, and lists or reads them, storing everything through the
 * repositories and announcing each step on the message bus. Status changes all go through Update,
 * which reads the stored definition, builds a changed copy with a record `with` expression, saves
 * it and publishes JobChanged; the calling action then publishes its own message. ShutdownEngine
 * aborts each Running job before sending the engine shutdown message. A static check on file ACLs
 * decides whether a job can be created, based on the machine store file.
 */
using DiscoveryPortal.Common;
using static DiscoveryPortal.Common.Paths;
using DiscoveryPortal.Domain.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DiscoveryPortal.Domain.Jobs
{
    public sealed class JobManager
    {
        private readonly ICredentialRepository credentialManager;
        private readonly IJobRepository jobRepository;
        private readonly IMessageBus messageBus;

        public JobManager(IJobRepository jobRepository, IMessageBus messageBus, ICredentialRepository credentialManager)
        {
            this.jobRepository = jobRepository;
            this.messageBus = messageBus;
            this.credentialManager = credentialManager;
        }

        public void AbortJob(JobDefinitionId jobDefinitionId)
        {
            // The timestamp in the status message makes the copy differ from the stored record, so
            // Update normally saves it and publishes JobChanged before the JobAborted message
            // below.
            Update(jobDefinitionId, job => job with
            {
                Status = JobStatusEnum.Cancelled,
                StatusMessage = $"Aborted due to application shutdown by {Environment.UserName} at {DateTime.Now}"
            });

            // Sent even when Update returns early, so subscribers always receive the abort notice.
            messageBus.SendMessage(new JobAborted(jobDefinitionId));
        }

        public void CancelJob(JobDefinitionId jobDefinitionId)
        {
            Update(jobDefinitionId, job => job with
            {
                Status = JobStatusEnum.Cancelled,
                StatusMessage = $"Cancelled by user {Environment.UserName} at {DateTime.Now}"
            });

            messageBus.SendMessage(new JobCancelled(jobDefinitionId));
        }

        public void CancelJobs(IEnumerable<JobDefinition> jobs)
        {
            foreach (JobDefinition job in jobs)
            {
                CancelJob(job.Id);
            }
        }

        /// <summary>
        /// The id is created before the try block so the JobFailed message in the catch can carry
        /// it even if CreateJob itself throws.
        /// </summary>
        public JobDefinition Create<TConfig>(NewJobDefinition newJobDefinition, TConfig configuration, params Credentials[] credentials) where TConfig : JobConfiguration
        {
            JobDefinitionId id = new JobDefinitionId(Guid.NewGuid());

            try
            {
                // Building SummaryLogPath calls GetSummaryLogPath, which also creates the log
                // directory, so the directory exists before the definition is stored.
                JobDefinition job = jobRepository.CreateJob(new JobDefinition
                {
                    Id = id,
                    Created = DateTime.Now,
                    Status = JobStatusEnum.Created,
                    Archived = false,
                    User = Environment.UserName,
                    BytesUploaded = 0,
                    StatusMessage = $"Created by {Environment.UserName}",
                    TotalSizeBytes = 0,
                    DocumentsUploaded = 0,
                    DocumentCount = newJobDefinition.DocumentCount,
                    SourceApplication = newJobDefinition.SourceApplication,
                    TargetApplication = newJobDefinition.TargetApplication,
                    SourceUploadName = newJobDefinition.UploadName,
                    TargetProject = newJobDefinition.TargetProjectName,
                    SourceProject = newJobDefinition.SourceProjectName,
                    SummaryLogPath = GetSummaryLogPath(id).FullPath,
                    CanRetryErrors = newJobDefinition.CanRetryErrors
                });

                // Steps run in order: definition, configuration, credentials, then JobCreated; if
                // a later step throws, the catch does not remove what earlier steps already
                // stored.
                jobRepository.SaveConfiguration(id, configuration);
                // An explicit null passed as the params array reaches SaveCredentials as null,
                // which returns without storing anything.
                SaveCredentials(id, credentials);
                messageBus.SendMessage(new JobCreated(job, configuration));
                return job;
            }
            catch (Exception ex)
            {
                messageBus.SendMessage(new JobFailed(id, ex));
                // A bare rethrow keeps the original stack trace after the failure has been
                // published.
                throw;
            }
        }

        public void DeleteJob(JobDefinitionId jobId)
        {
            // The definition is read before deletion so the message can carry the full job after
            // the repository no longer has it.
            JobDefinition job = jobRepository.GetJob(jobId);
            jobRepository.DeleteJob(jobId);
            messageBus.SendMessage(new JobDeletedMessage(job));
        }

        public IReadOnlyCollection<JobDefinition> GetAllJobs()
        {
            // Archived jobs are left out, and ToList gives callers a fixed snapshot rather than a
            // deferred query.
            return jobRepository.GetAllJobs()
                .Where(f => f.Archived == false).ToList();
        }

        public T GetConfiguration<T>(JobDefinitionId jobDefinitionId) where T : JobConfiguration
        {
            return jobRepository.GetConfiguration<T>(jobDefinitionId);
        }

        public JobDefinition GetJob(JobDefinitionId jobDefinitionId)
        {
            return jobRepository.GetJob(jobDefinitionId);
        }

        private IEnumerable<JobDefinition> GetActiveJobs()
        {
            // Archived is not filtered here, so archived jobs in Running are included; ToList
            // fixes the set before ShutdownEngine starts changing statuses.
            return jobRepository.GetAllJobs().Where(j => j.Status == JobStatusEnum.Running).ToList();
        }

        public void PauseJob(JobDefinitionId jobDefinitionId)
        {
            Update(jobDefinitionId, job => job with
            {
                Status = JobStatusEnum.Paused,
                StatusMessage = $"Paused by user {Environment.UserName} at {DateTime.Now}"
            });

            messageBus.SendMessage(new JobPaused(jobDefinitionId));
        }

        public void ResumeJob(JobDefinitionId jobDefinitionId)
        {
            Update(jobDefinitionId, job => job with
            {
                Status = JobStatusEnum.Resuming,
                StatusMessage = $"Resumed by user {Environment.UserName} at {DateTime.Now}"
            });

            // The job is read again after Update so JobResumed carries the stored definition with
            // status Resuming.
            JobDefinition job = GetJob(jobDefinitionId);
            messageBus.SendMessage(new JobResumed(job));
        }

        public void ShutdownEngine()
        {
            // Only jobs in Running are aborted; Paused or Resuming jobs are left as they are
            // before the shutdown message.
            foreach (JobDefinition job in GetActiveJobs())
            {
                AbortJob(job.Id);
            }
            messageBus.SendMessage(new EngineShutdownMessage());
        }

        private FilePath GetSummaryLogPath(JobDefinitionId jobDefinitionId)
        {
            // The folder sits under the machine-wide CommonApplicationData location, so it is
            // shared by all users on the machine.
            DirectoryPath path = new DirectoryPath(Environment.SpecialFolder.CommonApplicationData)
                .CombineDirectory(@"PriviDor\DiscoveryPortal\SummaryLogs");

            path.EnsureExists();
            return path.ToFile(new string[] { $"DiscoveryPortalJobSummary_{jobDefinitionId}.txt" });
        }

        private void SaveCredentials(JobDefinitionId jobDefinitionId, IEnumerable<Credentials> credentials)
        {
            if (credentials is null)
            {
                return;
            }

            foreach (Credentials credential in credentials)
            {
                // Null entries in the array are skipped instead of being passed to the credential
                // store.
                if (credential is null) continue;
                credentialManager.StoreJobCredentials(jobDefinitionId, credential);
            }
        }

        private void Update(JobDefinitionId jobDefinitionId, Func<JobDefinition, JobDefinition> updateDefinition)
        {
            JobDefinition oldDefinition = GetJob(jobDefinitionId);
            JobDefinition definition = updateDefinition(oldDefinition);

            // Records compare by value, so an update that changes no field saves nothing and
            // publishes no JobChanged.
            if (oldDefinition == definition)
            {
                return;
            }

            // The definition is saved before JobChanged is published, so subscribers that read the
            // repository see the new state.
            jobRepository.UpdateJob(definition);
            messageBus.SendMessage(new JobChanged(definition));
        }

        public static bool HasWritePermission(string filePath)
        {
            try
            {
                // A missing or unreadable path makes GetAttributes throw, which ends in the catch
                // below and returns true.
                if ((File.GetAttributes(filePath) & FileAttributes.ReadOnly) != 0) return false;

                FileSecurity fileSecurity = new FileInfo(filePath).GetAccessControl();
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    // Requesting rules as SecurityIdentifier is what makes the cast on the next
                    // line valid.
                    foreach (FileSystemAccessRule rule in fileSecurity
                        .GetAccessRules(includeExplicit: true, includeInherited: true, targetType: typeof(SecurityIdentifier)))
                    {
                        SecurityIdentifier identifier = (SecurityIdentifier)rule.IdentityReference;

                        // False is returned only for a Deny rule that covers WriteData and names
                        // the current user or one of their groups; Allow rules are never examined.
                        if (
                            (identity.User.Equals(identifier) || principal.IsInRole(identifier)) &&
                            (rule.FileSystemRights & FileSystemRights.WriteData) != 0 &&
                            rule.AccessControlType == AccessControlType.Deny)
                        {
                            // Explicitly denied
                            return false;
                        }
                    }
                }

                // No explicit deny found → assume allowed
                return true;
            }
            catch
            {
                // On exception, assume allowed
                return true;
            }
        }

        public bool CanCreateJob()
        {
            // MachineStoreFile comes from the static import of Paths, the same path exposed by
            // MachineStoreFilePath.
            return HasWritePermission(MachineStoreFile.FullPath);
        }

        public string MachineStoreFilePath => MachineStoreFile.FullPath;
    }
}
