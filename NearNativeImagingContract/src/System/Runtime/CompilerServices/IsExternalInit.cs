/*
 * Lets the init-only setters used throughout these types build on frameworks that lack this marker
 * type.
 */
namespace System.Runtime.CompilerServices
{
    internal class IsExternalInit
    {
    }
}
