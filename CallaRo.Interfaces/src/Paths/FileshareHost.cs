namespace CallaRo.Interfaces.Paths
{
	using System;
	using CallaRo.Interfaces.Exceptions;

	/// <summary>
	/// Represents the fileshare host.
	/// </summary>
	public class FileshareHost
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FileshareHost"/> class.
		/// </summary>
		/// <param name="fileshareHostName">The dns name of the EDDS fileshares host.</param>
		public FileshareHost(string fileshareHostName)
		{
			ValidateFileshareHost(fileshareHostName);

			this.Host = fileshareHostName;
		}

		internal string Host { get; }

		private static void ValidateFileshareHost(string fileshareHostName)
		{
			// The name must start with \\files, parse as an absolute URI, and have exactly one
			// segment. So \\files passes, while \\files\share yields "/" and "share" and is
			// rejected. A null name throws NullReferenceException from StartsWith.
			if (fileshareHostName.StartsWith(@"\\files") && Uri.TryCreate(fileshareHostName, UriKind.Absolute, out var uri) && uri.Segments.Length == 1)
			{
				return;
			}

			throw new InvalidPathException("Provided fileshare host name is not valid.");
		}
	}
}
