/*
 * Tracks jobs waiting to run and jobs already running, driven by job lifecycle messages from the
 * bus, and reports whether another job may start. The constructor subscribes to the bus and then
 * seeds the waiting list in the order it is given, and later creations and resumptions are
 * appended to the end of that list. Every read and write of both lists goes through one
 * reader-writer lock, so handlers on other threads and the two query properties see consistent
 * lists.
 */
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DiscoveryPortal.Jobs
{
    /// <summary>
    /// Holds waiting jobs in jobs and started ones in activeJobs; a job moves from the first to the
    /// second only on JobStarted, and any end event or a pause drops it from both.
    /// </summary>
    internal sealed class JobQueue : IMessageListener<JobCreated>,
        IMessageListener<JobStarted>,
        IMessageListener<JobCancelled>,
        IMessageListener<JobAborted>,
        IMessageListener<JobFailed>,
        IMessageListener<JobCompleted>,
        IMessageListener<JobPaused>,
        IMessageListener<JobResumed>
    {
        private readonly List<JobDefinition> activeJobs = new List<JobDefinition>();
        private readonly int maxJobs;
        private readonly List<JobDefinition> jobs = new List<JobDefinition>();
        /// <summary>
        /// Guards both lists: the queries take the read lock and every change takes the write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim();

        public JobQueue(IMessageBus messageBus, IEnumerable<JobDefinition> queuedJobs, int maxJobs)
        {
            this.maxJobs = maxJobs;
            messageBus.Subscribe(this);

            foreach (var job in queuedJobs)
            {
                // Seeding keeps the caller's order, so the waiting list starts out in whatever
                // order the caller supplied.
                Enqueue(job);
            }
        }

        public bool HasAvailableProcessingSlots
        {
            get
            {
                readerWriterLock.EnterReadLock();
                try
                {
                    // The limit is the smaller of the setting and the core count; with maxJobs 8
                    // on 4 cores it is 4, so 3 active jobs gives true and 4 gives false. A maxJobs
                    // of zero or less always gives false.
                    var slotLimit = Math.Min(maxJobs, Environment.ProcessorCount);
                    return activeJobs.Count < slotLimit;
                }
                finally
                {
                    readerWriterLock.ExitReadLock();
                }
            }
        }

        public IReadOnlyCollection<JobDefinition> QueuedJobs
        {
            get
            {
                readerWriterLock.EnterReadLock();
                try
                {
                    // Returns a copy, so callers can iterate it after the lock is released while
                    // handlers keep changing the list.
                    return jobs.ToArray();
                }
                finally
                {
                    readerWriterLock.ExitReadLock();
                }
            }
        }

        public void Handle(JobAborted message)
        {
            RemoveJob(message.Id);
        }

        public void Handle(JobCancelled message)
        {
            RemoveJob(message.Id);
        }

        public void Handle(JobCompleted message)
        {
            RemoveJob(message.Id);
        }

        public void Handle(JobCreated message)
        {
            Enqueue(message.Job);
        }

        public void Handle(JobFailed message)
        {
            RemoveJob(message.Id);
        }

        public void Handle(JobPaused message)
        {
            RemoveJob(message.Id);
        }

        public void Handle(JobResumed message)
        {
            // A resumed job goes to the end of the waiting list, behind jobs already waiting.
            Enqueue(message.Job);
        }

        public void Handle(JobStarted message)
        {
            MarkAsActive(message.Id);
        }

        private void Enqueue(JobDefinition job)
        {
            readerWriterLock.EnterWriteLock();
            try
            {
                // Appends without checking the id, so the same job can be listed more than once.
                jobs.Add(job);
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }
        }

        private void MarkAsActive(JobDefinitionId jobId)
        {
            readerWriterLock.EnterWriteLock();
            try
            {
                // Only the waiting list is searched, so a start message for an id that is not
                // waiting changes nothing and adds nothing to the active count.
                var job = jobs.FirstOrDefault(j => j.Id == jobId);
                if (job == null)
                {
                    return;
                }

                jobs.Remove(job);
                activeJobs.Add(job);
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }
        }

        private void RemoveJob(JobDefinitionId jobId)
        {
            readerWriterLock.EnterWriteLock();
            try
            {
                // Both lists are searched because an end or pause message can arrive before or
                // after the start message; an unknown id is a no-op, and only the first match in
                // each list is removed.
                var job = jobs.FirstOrDefault(j => j.Id == jobId);
                if (job != null)
                {
                    jobs.Remove(job);
                }

                job = activeJobs.FirstOrDefault(j => j.Id == jobId);
                if (job != null)
                {
                    activeJobs.Remove(job);
                }
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }
        }
    }
}
