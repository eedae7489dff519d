/*
 * Local conversion: forward slashes become the platform separator, a bare drive letter gets a
 * trailing separator, and Path.GetFullPath then normalizes the path and resolves relative paths.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace Relativity.DataTransfer.Nodes.PathConversion
{
    /// <inheritdoc />
    /// <remarks>Local conversion should be performed for relative paths as well.</remarks>
    public class LocalCanonicalFormConverter : CanonicalFormConverterBase
    {
        protected override string RemoveAdditionalSlashes(string path)
        {
            return Path.GetFullPath(path);
        }

        protected override string FixSlashes(string path)
        {
            string result = path.Replace(PathConstants.UnixDirectorySeparator, PathConstants.DirectorySeparatorAsString);
            // On Windows, GetFullPath would resolve "C:" against the current directory on that
            // drive, so it is turned into "C:\" first.
            return IsLocalDiskWithoutSeparator(result) ? result + PathConstants.DirectorySeparatorAsString : result;
        }

        private static bool IsLocalDiskWithoutSeparator(string path)
        {
            return Regex.IsMatch(path, @"^[a-zA-Z](:)$");
        }
    }
}
