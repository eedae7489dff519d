/*
 * Choices for what to do when an implementation is registered more than once.
 */
namespace TinyIoC
{
    internal enum DuplicateImplementationActions
    {
        RegisterSingle,
        RegisterMultiple,
        Fail
    }
}
