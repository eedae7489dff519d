using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// Model for the EdaUserAudit objects and the database operations.
    /// </summary>
    internal sealed class EdaUserAuditModel : IEdaUserAuditModel
    {
        /// <summary>
        /// The repository to use for EdaUserAudit operations.
        /// </summary>
        private readonly IEdaUserAuditRepository EdaUserAuditRepo;

        /// <summary>
        /// Creates a new EdaUserAudit model.
        /// </summary>
        /// <param name="edaUserAuditRepository">The repository to use for EdaUserAudit operations.</param>
        internal EdaUserAuditModel(IEdaUserAuditRepository edaUserAuditRepository)
        {
            // Stored without a null check; a null repository fails on the first audit call.
            EdaUserAuditRepo = edaUserAuditRepository;
        }

        /// <inheritdoc />
        public void DeleteAllUserAudits()
        {
            EdaUserAuditRepo.DeleteAllUserAudits();
        }

        /// <inheritdoc />
        public int GetCountOfAuditEntries()
        {
            return EdaUserAuditRepo.GetCountOfAuditEntries();
        }

        /// <inheritdoc />
        public ICollection<EdaUserAudit> GetPagedUserAudits(int pageNumber, int numberOfItemsPerPage)
        {
            return EdaUserAuditRepo.GetPagedUserAudits(pageNumber, numberOfItemsPerPage);
        }

        /// <inheritdoc />
        public void LogUserEntry(string performedBy, Guid userId, string userName, UserAuditAction action, IEnumerable<string>? changes)
        {
            // Built here rather than in the repository so the timestamp and change list are set
            // before the entry is stored.
            var newEntry = new EdaUserAudit()
            {
                Action = action,
                UserId = userId,
                Username = userName,
                PerformedOn = DateTime.Now.ToUniversalTime(),
                PerformedBy = performedBy
            };

            // Changes may be null; what SetChanges stores for null is decided by the entity.
            newEntry.SetChanges(changes);

            // The entry is fully populated before it is handed over; the repository only persists
            // it.
            EdaUserAuditRepo.LogUserEntry(newEntry);
        }
    }
}
