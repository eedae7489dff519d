/*
 * Lets init-only setters, such as those on the workflow records, compile on older frameworks.
 */
namespace System.Runtime.CompilerServices
{
    internal class IsExternalInit
    {
    }
}
