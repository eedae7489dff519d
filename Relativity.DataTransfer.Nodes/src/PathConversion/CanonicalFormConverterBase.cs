/*
 * Turns a raw path into canonical form in a fixed order: trim whitespace, rewrite long prefixes,
 * then call the subclass hooks, first to fix slashes and then to remove extra ones. Subclasses
 * supply only those two hooks.
 */
namespace Relativity.DataTransfer.Nodes.PathConversion
{
    /// <inheritdoc />
    /// <remarks>Template design pattern</remarks>
    public abstract class CanonicalFormConverterBase : ICanonicalFormConverter
    {
        /// <inheritdoc />
        public string Convert(string rawPath)
        {
            string cleanedPath = rawPath.Trim();
            string pathWithFixedPrefix = FixPathPrefix(cleanedPath);
            string pathWithFixedSlashes = FixSlashes(pathWithFixedPrefix);
            string pathWithoutAdditionalSlashes = RemoveAdditionalSlashes(pathWithFixedSlashes);
            return pathWithoutAdditionalSlashes;
        }

        /// <summary>
        /// "\\?\UNC\server\share" becomes "\\server\share". For "\\?\C:\x", TrimStart removes every
        /// leading '\' and '?', giving "C:\x". Other paths pass through unchanged.
        /// </summary>
        private static string FixPathPrefix(string path)
        {
            string result = path;

            if (path.StartsWith(PathConstants.UncPathLongPrefix))
            {
                string pathWithTrimmedLongUncPrefix = path.Substring(PathConstants.UncPathLongPrefix.Length).TrimStart(PathConstants.WindowsSingleCharDirectorySeparator);
                result = PathConstants.UncPathShortPrefix + pathWithTrimmedLongUncPrefix;
            }
            else if (path.StartsWith(PathConstants.DevicePathSpecifier))
            {
                result = path.TrimStart(PathConstants.DevicePathSpecifier.ToCharArray());
            }

            return result;
        }

        protected abstract string RemoveAdditionalSlashes(string path);

        protected abstract string FixSlashes(string path);
    }
}
