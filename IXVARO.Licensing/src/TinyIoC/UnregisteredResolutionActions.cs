/*
 * Choices for resolving an unregistered type: attempt it, fail, or only for generics.
 */
namespace TinyIoC
{
    internal enum UnregisteredResolutionActions
    {
        AttemptResolve,
        Fail,
        GenericsOnly
    }
}
