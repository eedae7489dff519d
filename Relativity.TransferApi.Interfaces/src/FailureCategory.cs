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

		Unknown = 7,

		// Categories the transfer core sets: retry classes of a native I/O failure (its I/O
		// exception adapter) and classes of an exception that is no TapiException (its failure
		// classifier).
		NoRetry = 8,

		ShortDelay = 9,

		LongDelay = 10,

		StatusChecking = 11,

		BusyRetry = 12,

		ClientSideFailure = 13,

		TransientFailure = 14,

		NetworkFailure = 15
	}
}
