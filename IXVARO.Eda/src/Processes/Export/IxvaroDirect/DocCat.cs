using System;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// IXVARO Doc Cats (mapped to IXVARO Databases Edoc_Support.EDoc_Cat table
    /// Support_ID, Category, Description (category definition), Image (path to 16x16 image), Image_Indexed ( an index number for the image list (actual documentCategory imgIndex is 16x16 image index + 1, so a document category of unknown types (FileCategory.Unknown) uses image index 0 + 1)
    /// 
    /// Category enum values mapped to document category list in
    /// IXVARO\Development\Snapshots\CorelDBRefresh\edoc_support.txt
    /// </summary>
    [Flags]
    internal enum DocCat
    {
        /// <summary>
        /// 1
        /// </summary>
        EDOC = 0x0001,
        /// <summary>
        /// 2
        /// </summary>
        MAILITEM = 0x0002,
        /// <summary>
        /// 4
        /// </summary>
        ATTACHMENT = 0x0004,
        /// <summary>
        /// 8
        /// </summary>
        ATTACHPARENT = 0x0008,
        /// <summary>
        /// 16
        /// </summary>
        EMBEDDED_FILE = 0x0010,
        /// <summary>
        /// 32
        /// </summary>
        ARCHIVEITEM = 0x0020,
        /// <summary>
        /// 64
        /// </summary>
        LOOSE_MAILITEM = 0x0040,
        /// <summary>
        /// 128
        /// </summary>
        ENCRYPTED = 0x0080,
        /// <summary>
        /// 256
        /// </summary>
        DECRYPTED = 0x0100,
        /// <summary>
        /// 512
        /// </summary>
        ARCHIVE = 0x0200,
        /// <summary>
        /// 1024
        /// </summary>
        EXTRACTION_FAILURE = 0x0400,
        /// <summary>
        /// 2048
        /// </summary>
        PARTIAL_EXCLUSION = 0x0800,
        /// <summary>
        /// 4096
        /// </summary>
        FILEFILTER = 0x1000,
        /// <summary>
        /// 8192
        /// </summary>
        MBOX = 0x2000,
        /// <summary>
        /// 16384
        /// </summary>
        INSTANT_MESSAGE = 0x4000,
        /// <summary>
        /// 32768
        /// </summary>
        OST_STORE_ITEM = 0x8000,
        /// <summary>
        /// 65536
        /// </summary>
        DENIST = 0x10000,
        /// <summary>
        /// A separate high bit, well above DENIST, so it combines with any of the lower flags
        /// without clashing.
        /// </summary>
        EDOCSPLITMERGE = 0x40000000,
    }
}
