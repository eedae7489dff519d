// The row classes carry [DebuggerDisplay] with no using line for it.
global using System.Diagnostics;
