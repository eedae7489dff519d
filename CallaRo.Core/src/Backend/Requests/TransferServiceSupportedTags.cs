/*
 * Tag keys and values that mark transfer jobs by kind, such as download, diagnostic throughput
 * check and import/export job id.
 */
namespace CallaRo.Core.Backend.Requests
{
    internal static class TransferServiceSupportedTags
    {
        public const string DOWNLOAD_JOB_TAG_VALUE = "dd8d041a00c64c929b2354b60f902fbe";
        /// <summary>
        /// Declared static readonly, not const, so it cannot be used where C# requires a constant,
        /// such as a switch case label or attribute argument.
        /// </summary>
        public static readonly string DIAGNOSTIC_JOB_TAG_VALUE = "def68de14e1a41ada498e9d62100d00e";
        public const string WIE_JOB_TAG_KEY = "importExportJobId";
        public const string DOWNLOAD_JOB_TAG_KEY = "download";
        public const string DOWNLOAD_FILENAME_TAG_KEY = "filename";
        public const string DIAGNOSTIC_JOB_TAG_KEY = "throughputCheck";
    }
}
