using System;

namespace PriviDor.QuaroVik.ExtensionLibrary;

public static class EnumEx
{
    /// <summary>
    /// True when every bit of flag is set in value (Enum.HasFlag).
    /// </summary>
    public static bool Has<T>(this T value, T flag) where T : struct, Enum => value.HasFlag(flag);
}
