/*
 * Separator and path-prefix values. The platform separator is the backslash on Windows-based file
 * systems and '/' elsewhere, and the string forms are derived from the char forms.
 */
using System.IO;
using Relativity.DataTransfer.Nodes.Internal;

namespace Relativity.DataTransfer.Nodes
{
    public static class PathConstants
    {
        public static char UnixSingleCharDirectorySeparator { get; } = '/';
        /// <summary>
        /// Static initializers run in textual order, so this must stay below the char it is derived
        /// from or it would capture '\0'.
        /// </summary>
        public static string UnixDirectorySeparator { get; } = UnixSingleCharDirectorySeparator.ToString();

        /// <summary>
        /// Returns directory separator as <see cref="char"/> based on platform.
        /// </summary>
        public static readonly char DirectorySeparatorAsChar = FileSystemType.IsWindowsBased ? Path.DirectorySeparatorChar : UnixSingleCharDirectorySeparator;

        /// <summary>
        /// Depends on DirectorySeparatorAsChar being initialized first; moving it above that field
        /// would make it hold '\0'.
        /// </summary>
        public static string DirectorySeparatorAsString { get; } = DirectorySeparatorAsChar.ToString();
        public static char WindowsSingleCharDirectorySeparator { get; } = '\\';
        public static string UncPathLongPrefix { get; } = @"\\?\UNC";
        public static string UncPathShortPrefix { get; } = @"\\";
        public static string DevicePathSpecifier { get; } = @"\\?\";
    }
}
