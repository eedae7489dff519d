namespace CallaRo.Interfaces.Paths
{
	using System;

	using CallaRo.Interfaces.Exceptions;

	/// <summary>
	/// Represents the path identifying either a file or a directory.
	/// </summary>
	public abstract class PathBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PathBase"/> class.
		/// </summary>
		/// <param name="path">Abstracts the absolute or relative path to a file or directory.</param>
		protected PathBase(string path)
		{
			// Validation runs before assignment and throws on failure, so no derived path is ever
			// created holding an invalid Path.
			Validate(path);

			this.Path = path;
		}

		internal string Path { get; }

		private static void Validate(string path)
		{
			// Null and empty strings are always rejected. Any other string must parse as a
			// relative or absolute URI.
			if (Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out _) && !string.IsNullOrEmpty(path))
			{
				return;
			}

			throw new InvalidPathException("Provided path is not a well formed path.");
		}

		/// <inheritdoc />
		public override string ToString() => this.Path;
	}
}
