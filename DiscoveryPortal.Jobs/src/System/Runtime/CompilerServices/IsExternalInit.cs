namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declaring this type lets the compiler accept init accessors on .NET Standard 2.0, which does
    /// not provide it.
    /// </summary>
    internal class IsExternalInit
    {
        // Used by the `init` accessor
    }
}
