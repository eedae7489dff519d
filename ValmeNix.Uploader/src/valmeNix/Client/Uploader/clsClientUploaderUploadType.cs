#nullable disable
namespace valmeNix.Client.Uploader
{
    /// <summary>
    /// Zero is UNDEFINED, so an unset value is never mistaken for a file upload; keep the explicit
    /// numbers when adding members.
    /// </summary>
    public enum clsClientUploaderUploadType
    {
        /// <summary>Undefined</summary>
        UNDEFINED = 0,
        /// <summary>Send Files</summary>
        FILE = 1,
        /// <summary>Send Folder</summary>
        FOLDER = 2,
        /// <summary>Scan for Native Files</summary>
        SCAN = 3,
        /// <summary>Send Files from Export</summary>
        EXPORT = 4
    }
}
