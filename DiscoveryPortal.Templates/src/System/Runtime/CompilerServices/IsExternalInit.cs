namespace System.Runtime.CompilerServices
{
    /// <summary> Needed to build .NET Standard records</summary>
    internal class IsExternalInit
    {
    }
}
