using IXVARO.EdaData.Management;

using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	/// <summary>
	/// Contract for the user audit log.
	/// </summary>
	public interface IEdaUserAuditRepository
	{
		void DeleteAllUserAudits();

		int GetCountOfAuditEntries();

		/// <summary>
		/// Use with GetCountOfAuditEntries to work out how many pages exist.
		/// </summary>
		ICollection<EdaUserAudit> GetPagedUserAudits(int pageNumber, int numberOfItemsPerPage);

		/// <summary>
		/// Logs a user audit entry (API call) and its description to the auditLogging database table.
		/// </summary>
		/// <param name="userAudit">The User audit log instance to insert</param>
		void LogUserEntry(EdaUserAudit userAudit);
	}
}
