/*
 * Splits an Azure storage URI into its account authority, its container name and the path below
 * the container.
 */
using System;
using System.Linq;

namespace CallaRo.Azure.Utility
{
    internal static class AzurePathInterpreter
    {
        public static Uri GetStorageAccount(Uri path)
        {
            return new Uri(path.GetLeftPart(UriPartial.Authority));
        }

        public static string GetContainer(Uri path)
        {
            return path.Segments[1].Trim('/');
        }

        public static string GetRelativePath(Uri path)
        {
            // For /cont/a/b%20c/, the segments after the container join to a/b%20c/, then trimming
            // gives a/b%20c and unescaping gives a/b c.
            return Uri.UnescapeDataString(string.Join(string.Empty, path.Segments.Skip(2).TakeWhile(s => !string.IsNullOrEmpty(s)).ToArray()).TrimEnd('/'));
        }
    }
}
