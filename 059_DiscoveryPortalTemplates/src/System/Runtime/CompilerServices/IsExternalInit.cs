namespace System.Runtime.CompilerServices
{
    /// <summary> Needed to build .NET Standard records</summary>
    public class IsExternalInit
    {
    }
}
