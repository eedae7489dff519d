/*
 * Formats a string; with null or empty args it passes one empty string, so a {0} placeholder
 * becomes empty instead of throwing.
 */
namespace CallaRo.Core.Utility;

/// <summary>
/// The resource extensions class.
/// </summary>
internal static class ResourceExtensions
{
    internal static string FormatArgs(this string format, params object[] args)
    {
        if (args == null || args.Length == 0)
        {
            return string.Format(format, string.Empty);
        }

        return string.Format(format, args);
    }
}
