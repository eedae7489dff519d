// The linked review service stand-in declares a record; the program and the job engine both show
// their own internal IsExternalInit to these tests, so the tests hold theirs to settle which one.
namespace System.Runtime.CompilerServices
{
    internal static class IsExternalInit
    {
    }
}
