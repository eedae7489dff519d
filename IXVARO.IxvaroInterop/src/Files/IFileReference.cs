/*
 * Exposes the file system path of a referenced file.
 */
namespace IXVARO.IxvaroInterop.Files
{
	public interface IFileReference
	{
		string Path { get; }
	}
}
