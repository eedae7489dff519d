/*
 * Outcome codes for a parse: none yet, success, overflow or invalid input.
 */
namespace Newtonsoft.Json.Utilities
{
    internal enum ParseResult
    {
        None = 0,
        Success = 1,
        Overflow = 2,
        Invalid = 3
    }
}
