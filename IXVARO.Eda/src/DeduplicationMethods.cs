/*
 * Keys for spotting duplicates: hash algorithms, optionally per custodian, or file name or path.
 */
namespace IXVARO.Eda
{
    public enum DeduplicationMethods
    {
        Md5,
        Sha1,
        Md5Custodian,
        Sha1Custodian,
        Sha384,
        FileName,
        Hash,
        FileNameAndHash,
        PathAndHash
    }
}
