/*
 * Describes a file on disk. The name is used as the path to read, and ShortName is that name
 * without directory or extension.
 */
using System.IO;

namespace IXVARO.Analytics.Common.ResourceManagement
{
	public class ContentFileDescriptor : IResourceDescriptor
	{
		private readonly string _baseDirectory;
		private readonly string _name;

		public ContentFileDescriptor(string name, string baseDirectory)
		{
			_name = name;
			_baseDirectory = baseDirectory;
		}

		public string Name => _name;

		public string ShortName => Path.GetFileNameWithoutExtension(_name);

		public string BaseDirectory => _baseDirectory;

		/// <summary>
		/// When Name is already absolute, Path.Combine returns it unchanged.
		/// </summary>
		public string FullPath => Path.Combine(BaseDirectory, Name);

		public string GetString()
		{
			return File.ReadAllText(_name);
		}
	}
}
