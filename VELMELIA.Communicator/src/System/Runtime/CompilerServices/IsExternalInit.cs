namespace System.Runtime.CompilerServices;

/// <summary>
/// Allows the use of the init keyword.
/// </summary>
internal class IsExternalInit { }
