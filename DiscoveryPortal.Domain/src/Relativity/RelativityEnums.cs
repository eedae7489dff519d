/*
 * Groups three option sets as nested enums: error handling (log with or without retry), how native
 * files are handled, and whether records append, overlay or both.
 */
namespace DiscoveryPortal.Domain.Relativity
{
    public class RelativityEnums
    {
        public enum RelativityErrorRecoveryModeEnum
        {
            LogDoNotRetry,
            LogRetry
        }

        public enum RelativityNativeFileCopyModeEnum
        {
            DoNotImportNativeFiles,
            CopyFiles,
            SetFileLinks
        }

        public enum RelativityOverwriteModeEnum
        {
            Append,
            Overlay,
            AppendOverlay
        }
    }
}
