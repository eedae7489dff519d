/*
 * Byte-sized object type codes. Each carries a Description attribute with display text that can be
 * read through System.ComponentModel. 0xFF is labelled INVALID.
 */
using System.ComponentModel;

namespace IXVARO.PstMsgProcessor
{
    public enum DirectoryObjectType : byte
    {
        [Description("Unallocated")]
        Unallocated = 0x00,

        [Description("Storage Object")]
        StorageObject = 0x01,

        [Description("Stream Object")]
        StreamObject = 0x02,

        [Description("Root Storage Object")]
        RootStorageObject = 0x05,

        [Description("INVALID")]
        Invalid = 0xFF
    }
}
