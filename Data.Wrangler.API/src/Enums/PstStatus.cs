/*
 * States a PST check can report. The same values group paths in the unusable-PST report.
 */
namespace Data.Wrangler.API.Enums
{
    public enum PstStatus
    {
        Normal,
        NoFileName,
        NotFound,
        InUse,
        Corrupted,
        Encrypted,
        Unknown
    }
}
