namespace Relativity.TransferApi.Core.Logging
{
	/// <summary>
	/// The named operations whose start, end and failure are logged.
	/// </summary>
	internal enum Operation
	{
		General,
		TAPI,
		Transfer,
		TransferRunning,
		Enumeration,
		CreateEmptyDirectories
	}
}
