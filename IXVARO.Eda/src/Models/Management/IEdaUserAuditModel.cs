using System;
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// Records and reads the audit trail of changes made to user accounts. Reads are paged with a
    /// zero-based page number, so the last page index is the entry count divided by the page size,
    /// rounded up, minus one; for example 45 entries at 20 per page give pages 0 to 2.
    /// </summary>
    public interface IEdaUserAuditModel
    {
        /// <summary>
        /// Logs a user entry to the database
        /// </summary>
        /// <param name="performedBy">The user logged in</param>
        /// <param name="userId">The primary key (guid) for the user that changes are logged against</param>
        /// <param name="userName">The username the action is performed for</param>
        /// <param name="action">Action taken against the user</param>
        /// <param name="changes">List of Key/Value strings that indicate what has changed.</param>
        void LogUserEntry(string performedBy, Guid userId, string userName, UserAuditAction action, IEnumerable<string> changes);

        /// <summary>
        /// Gets a paged list of user audits
        /// </summary>
        /// <param name="pageNumber">Zero indexed page number</param>
        /// <param name="numberOfItemsPerPage">The number of items per page</param>
        /// <returns>List of user audits</returns>
        ICollection<EdaUserAudit> GetPagedUserAudits(int pageNumber, int numberOfItemsPerPage);

        /// <summary>
        /// Gets the count of audit entries in the table.
        /// </summary>
        /// <returns>The count of audit entries.</returns>
        int GetCountOfAuditEntries();

        /// <summary>
        /// Deletes all user audits in the table
        /// </summary>
        void DeleteAllUserAudits();
    }
}
