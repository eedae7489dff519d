/*
 * Choices for when a named resolution fails: fall back to unnamed or fail.
 */
namespace TinyIoC
{
    internal enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail
    }
}
