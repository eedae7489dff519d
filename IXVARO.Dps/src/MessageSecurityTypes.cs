/*
 * Kinds of message signing or encryption; None is 0.
 */
namespace IXVARO.Dps
{
    public enum MessageSecurityTypes
    {
        None = 0,
        SMIME_Signed = 1,
        SMIME_Encrypted = 2,
        MsOldSec_Signed = 3,
        MsOldSec_Encrypted = 4
    }
}
