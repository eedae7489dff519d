/*
 * Remote conversion: forward slashes become the platform separator, then every double backslash is
 * collapsed until none remains.
 */
namespace Relativity.DataTransfer.Nodes.PathConversion
{
    /// <inheritdoc />
    /// <remarks>Conversion for remote nodes supports only absolute paths.</remarks>
    public class RemoteCanonicalFormConverter : CanonicalFormConverterBase
    {
        protected override string RemoveAdditionalSlashes(string path)
        {
            string result = path;
            // One Replace pass can leave new pairs behind. With backslashes as the separator,
            // three backslashes become two after one pass and one after the second, so the loop
            // repeats until no double backslash is left.
            while (result.Contains(PathConstants.UncPathShortPrefix))
            {
                result = result.Replace(PathConstants.UncPathShortPrefix, PathConstants.DirectorySeparatorAsString);
            }

            return result;
        }

        protected override string FixSlashes(string path)
        {
            return path.Replace(PathConstants.UnixDirectorySeparator, PathConstants.DirectorySeparatorAsString);
        }
    }
}
