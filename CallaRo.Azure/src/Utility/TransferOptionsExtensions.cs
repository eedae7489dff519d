/*
 * Reads and writes the non-public MaxHttpConnections property of the library's TransferOptions
 * through reflection.
 */
using System.Reflection;
using Relativity.TransferApi.Interfaces;

namespace CallaRo.Azure.Utility
{
    internal static class TransferOptionsExtensions
    {
        public static void SetMaxHttpConnections(this TransferOptions transferOptions, uint maxHttpConnections)
        {
            PropertyInfo? propertyInfo = typeof(TransferOptions).GetProperty("MaxHttpConnections", BindingFlags.NonPublic | BindingFlags.Instance);

            propertyInfo.SetValue(transferOptions, maxHttpConnections);
        }

        public static uint? GetValueOfMaxHttpConnections(this TransferOptions transferOptions)
        {
            var propertyInfo = typeof(TransferOptions).GetProperty("MaxHttpConnections", BindingFlags.NonPublic | BindingFlags.Instance);

            // The value is round-tripped through its string form. If the property lookup finds
            // nothing, the null-conditional chain yields null, TryParse fails and the method
            // returns null; text that does not parse as uint also gives null.
            if (uint.TryParse(propertyInfo?.GetValue(transferOptions).ToString(), out var result))
            {
                return result;
            }

            return null;
        }
    }
}
