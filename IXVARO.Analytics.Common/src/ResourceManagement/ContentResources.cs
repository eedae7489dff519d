/*
 * Presents every file under a root directory, including its subdirectories, as a content file
 * descriptor.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVARO.Analytics.Common.ResourceManagement
{
	public class ContentResources : IResourceSelector
	{
		private readonly string _path;

		public ContentResources(string path)
		{
			_path = path;
		}

		public IEnumerator<IResourceDescriptor> GetEnumerator()
		{
			// Each descriptor gets the full file path as its name and the root as its base
			// directory; the files are listed again on each enumeration.
			var files = Directory.EnumerateFiles(_path, "*", SearchOption.AllDirectories)
				.Select(p => new { path = p, relative = p.Remove(0, _path.Length).TrimStart('\\') })
				.Select(b => new ContentFileDescriptor(b.path, _path));

			return files.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
