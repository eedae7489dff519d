namespace CallaRo.Azure
{
    internal static class Constants
    {
        public const char URL_SEPARATOR = '/';

        /// <summary>
        /// Used to identify endpoint suited for Blobs API
        /// </summary>
        public const string BLOB_DOMAIN_HINT = "blob";

        /// <summary>
        /// Used to identify endpoint suited for ADLS API
        /// </summary>
        public const string ADLS_DOMAIN_HINT = "dfs";

        /// <summary>
        /// Name of the directory used for diagnostic transfers.
        /// </summary>
        public const string DIAGNOSTIC_DIRECTORY_NAME = "transfer";
    }
}
