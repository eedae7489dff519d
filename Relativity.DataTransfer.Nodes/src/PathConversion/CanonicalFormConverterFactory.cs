namespace Relativity.DataTransfer.Nodes.PathConversion
{
    /// <inheritdoc />
    /// <remarks>For now path conversion is dependent on the beginning of the symbols in raw path</remarks>
    public class CanonicalFormConverterFactory : ICanonicalFormConverterFactory
    {
        /// <inheritdoc />
        public ICanonicalFormConverter Create(string path)
        {
            ICanonicalFormConverter converter = IsRemotePath(path) ? new RemoteCanonicalFormConverter() : (ICanonicalFormConverter)new LocalCanonicalFormConverter();
            return converter;
        }

        private static bool IsRemotePath(string path)
        {
            // A path is remote when it starts with '\' or '/' but not with "\\". Example:
            // "\share\x" and "/x" are remote; "\\srv\x", "C:\x" and relative paths are local.
            return (path.StartsWith(PathConstants.DirectorySeparatorAsString) || path.StartsWith(PathConstants.UnixDirectorySeparator)) && !path.StartsWith(PathConstants.UncPathShortPrefix);
        }
    }
}
