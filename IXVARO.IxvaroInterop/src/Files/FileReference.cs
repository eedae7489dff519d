/*
 * Holds a fixed path, which may be null, given at construction.
 */
namespace IXVARO.IxvaroInterop.Files
{
	public class FileReference : IFileReference
	{
		private readonly string _path;

		public FileReference( string path )
		{
			_path = path;
		}

		public string Path => _path;
	}
}
