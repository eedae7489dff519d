namespace Relativity.TransferApi.Interfaces
{
	/// <summary>
	/// Categorizes transfer failures. Other is the default zero value.
	/// </summary>
	public enum FailureCategory
	{
		Other = 0,

		NoDataAccess = 1,

		Network = 2,

		Disk = 3,

		RelOneInfrastructure = 4,

		ClientConfiguration = 5,

		ClientSystem = 6,

		Unknown = 7
	}
}
