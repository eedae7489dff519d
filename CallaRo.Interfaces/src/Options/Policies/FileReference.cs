namespace CallaRo.Interfaces.Options.Policies
{
	using System.Collections.Generic;

	/// <summary>
	/// A file handed to an <see cref="IFileExclusionPolicy"/>.
	/// </summary>
	public sealed class FileReference : IFileReference
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FileReference"/> class.
		/// </summary>
		/// <param name="absolutePath">The absolute path of the file.</param>
		/// <param name="systemProperties">The system properties of the entry.</param>
		public FileReference(string absolutePath, IReadOnlyDictionary<string, object> systemProperties)
		{
			this.AbsolutePath = absolutePath;
			this.SystemProperties = systemProperties;
		}

		/// <inheritdoc />
		public IReadOnlyDictionary<string, object> SystemProperties { get; }

		/// <inheritdoc />
		public string AbsolutePath { get; }
	}
}
