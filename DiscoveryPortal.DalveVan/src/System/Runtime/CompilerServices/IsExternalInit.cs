/*
 * Lets init accessors and records build on frameworks lacking this type.
 */
namespace System.Runtime.CompilerServices;

internal class IsExternalInit
{
}
