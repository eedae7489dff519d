namespace Relativity.TransferApi.Core.Interfaces.FileInfo
{
	/// <summary>
	/// Reads the dates of a local file for the metadata stored with it.
	/// </summary>
	internal interface IFileInfoFactory
	{
		IFileInfo CreateFileInfoForBedrock(string path);

		IFileInfo CreateSafeFileInfoForBedrock(string path);
	}
}
