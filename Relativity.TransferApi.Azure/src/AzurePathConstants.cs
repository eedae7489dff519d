namespace Relativity.TransferApi.Azure
{
    /// <summary>
    /// Defines the constants for azure path.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/rest/api/storageservices/Naming-and-Referencing-Containers--Blobs--and-Metadata
    /// </remarks>
    internal static class AzurePathConstants
    {
        /// <summary>
        /// Gets the azure path separator.
        /// </summary>
        public static char PathSeparator => '/';
    }
}
