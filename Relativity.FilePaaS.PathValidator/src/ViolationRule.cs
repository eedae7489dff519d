/*
 * Lists the rules a path can break, each with a fixed integer value; Custom is 999.
 */
namespace Relativity.FilePaaS.PathValidator
{
    public enum ViolationRule
    {
        UnsupportedCharacter = 0,

        UnsupportedUnicodeCharacter = 1,
        SegmentLength = 2,
        FullPathLength = 3,
        ReservedName = 4,
        TrailingDot = 5,
        NameConflict = 6,
        UnsupportedUtf32Character = 7,
        SegmentCount = 8,
        /// <summary>
        /// Values are set explicitly, so 9 and 11 to 13 have no member.
        /// </summary>
        PathSeparatorCharacter = 10,
        ReservedNameMangledBySamba = 14,

        /// <summary>
        ///     Custom validation rule for this instance.
        /// </summary>
        Custom = 999,
    }
}
