/*
 * Encryption modes 0 to 3, each with a readable Description. Unknown is 3, so an uninitialised
 * value reads as None.
 */
using System.ComponentModel;

namespace IXVARO.PstMsgProcessor
{
    public enum EncryptionType
    {
        [Description("Not Encrypted")]
        None = 0,

        [Description("Compressible Encryption")]
        Compressible = 1,

        [Description("High Encryption")]
        High = 2,

        [Description("Unknown Encryption")]
        Unknown = 3
    }
}
