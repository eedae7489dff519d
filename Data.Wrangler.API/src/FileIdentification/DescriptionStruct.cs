/*
 * Plain field record for one identified file type: its ID, name, MIME type, three flag words and
 * known extensions.
 */
namespace Data.Wrangler.API.FileIdentification
{
    public struct DescriptionStruct
    {
        #region Public Fields

        public int FileTypeId;
        public string DescriptionName;
        public string MimeType;
        public uint PlatformFlags;
        public uint ContentFlags;
        public uint StorageFlags;
        public string[] Extensions;

        #endregion Public Fields
    }
}
