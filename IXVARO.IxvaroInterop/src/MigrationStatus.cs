/*
 * Migration check outcomes; ProgramUpdateRequired is 0 and therefore the default value.
 */
namespace IXVARO.IxvaroInterop
{
	public enum MigrationStatus
	{
		ProgramUpdateRequired = 0,
		UpToDate = 1,
		MigrationRequired = 2,
		CreateRequired = 3
	}
}
