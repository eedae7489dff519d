using System;

namespace IXVARO.Dps.Hashing
{
    /// <summary>
    /// Describes the available algorithms used during hashing
    /// </summary>
    [Flags]
    public enum HashAlgorithms
    {
        /// <summary>
        /// Flags, so Md5 | Sha1 (value 3) requests both hashes in one pass.
        /// </summary>
        Md5 = 0x1,
        Sha1 = 0x2
    }
}
