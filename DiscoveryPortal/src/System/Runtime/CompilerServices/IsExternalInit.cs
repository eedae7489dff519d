/*
 * Empty marker type that C# needs for init accessors, as used by these records.
 */
namespace System.Runtime.CompilerServices
{
    internal class IsExternalInit
    {
    }
}
