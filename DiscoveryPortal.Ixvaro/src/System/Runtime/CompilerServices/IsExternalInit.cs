using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices;

/// <summary>
/// A token used in the implementation of
/// init-only properties of records.
/// Using it directly as a return type is not supported.
/// </summary>
/// <exclude/>
[EditorBrowsable(EditorBrowsableState.Never)]
internal class IsExternalInit;
