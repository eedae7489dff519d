/*
 * Kinds of time zone that a parsed date can carry.
 */
namespace Newtonsoft.Json.Utilities
{
    internal enum ParserTimeZone
    {
        Unspecified,
        Utc,
        LocalWestOfUtc,
        LocalEastOfUtc
    }
}
