/*
 * Declares a single method for recording a global audit action against an affected id.
 */
using IXVARO.EdaData.Audit;


namespace IXVARO.EdaRepository.Management
{
	public interface IGlobalAuditRepository
	{
		void AddAuditRecord(GlobalAuditActions action, string type, int affectedId, string affectedDescription, string additionalData = null);
	}
}
