/*
 * Selects which of MD5, SHA-1 or SHA-256 is the hash method.
 */
namespace ZalsaRen.Analytics.NearDuplicate
{
    public enum HashType
    {
        MD5,
        Sha1,
        Sha256
    }
}
