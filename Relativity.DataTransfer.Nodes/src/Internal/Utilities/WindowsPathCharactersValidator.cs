/*
 * Validates a Windows path in three ordered steps: null or blank input, reserved device names used
 * as folder segments, then characters the platform rejects in paths. Each failure throws its own
 * exception type, and the first failing check wins.
 */
using Relativity.DataTransfer.Nodes.PathConversion;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Relativity.DataTransfer.Nodes.Internal.Utilities
{
	/// <summary>
	/// The class is used to validate the path provided to the GetPath method. It will throw one of the path exceptions if the validation rule
	/// fails.
	/// </summary>
	internal class WindowsPathCharactersValidator : IPathCharactersValidator
	{
		/// <summary>
		/// Matches a reserved name only between two separators, case-insensitively, e.g. "C:\con\x"
		/// matches but "C:\con" and "C:\console\x" do not.
		/// </summary>
		private static readonly Regex ReservedAndInvalidWindowsFolderNamesRegex = new Regex(@"(\\|\/)(CON|PRN|AUX|NUL|COM\d|LPT\d)(\\|\/)", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();

		public void Validate(string path)
		{
			ValidateNullOrEmpty(path);

			if (CheckWindowsInvalidChars(path))
			{
				throw new InvalidWindowsCharacterException();
			}
			if (CheckInvalidPathCharacters(path))
			{
				throw new InvalidPathCharacterException();
			}
		}

		private static void ValidateNullOrEmpty(string inputPath)
		{
			var path = inputPath;

			if (path == null)
			{
				throw new ArgumentException("Path is null.");
			}

			// Trimming is only for this check; a whitespace-only path counts as empty.
			path = inputPath.Trim();
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentException("Path is empty.");
			}
		}

		private static bool CheckWindowsInvalidChars(string path)
		{
			return ReservedAndInvalidWindowsFolderNamesRegex.IsMatch(path);
		}

		private static bool CheckInvalidPathCharacters(string path)
		{
			return InvalidPathChars.Any(invalidPathChars => path.Contains(invalidPathChars.ToString()));
		}
	}
}
