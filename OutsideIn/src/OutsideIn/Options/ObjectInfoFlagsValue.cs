/*
 * Flag bits that describe an object's state. No member is zero, so an empty value has no name.
 */
using System;

namespace OutsideIn.Options
{
    [Flags]
    public enum ObjectInfoFlagsValue
    {
        PartialFile = 1,
        ProtectedFile = 2,
        UnsupportedCompression = 4,
        DRMFile = 8,
        UnidentifiedFile = 16,
        LinkToFile = 32,
        EncryptedFile = 64,
    } 
}
