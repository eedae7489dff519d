/*
 * Holds a path string and a flag choosing its separator, '\\' for Windows paths and '/' otherwise.
 * GetSegments splits the string on that separator, drops one empty entry at the start and one at
 * the end, and records each drop in a flag. The internal constructors go the other way: they take
 * segments and those flags and rebuild Value, putting a separator back wherever an empty entry was
 * dropped. So segments taken from a path such as "/a/b/" can be edited and turned back into a path
 * with the same leading and trailing separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Relativity.FilePaaS.PathValidator.Models
{
    public class FileSharePath
    {
        const char _PATH_SEPARATOR = '/';
        const char _WINDOWS_PATH_SEPARATOR = '\\';

        public string Value
        {
            get;
            private set;
        }

        public bool IsWindowsPath
        {
            get;
            private set;
        }


        /// <summary>
        /// Set to true by GetSegments when it drops an empty first entry, or by an internal
        /// constructor. BuildFromSegments then puts one separator before the joined segments.
        /// </summary>
        public bool WasLeadingEmptySegmentRemoved
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to true by GetSegments when it drops an empty last entry, or by an internal
        /// constructor. BuildFromSegments then adds one separator after the joined segments.
        /// </summary>
        public bool WasTrailingEmptySegmentRemoved
        {
            get;
            private set;
        }


        public FileSharePath(string path, bool isWindowsPath = false)
        {
            Value = path;
            IsWindowsPath = isWindowsPath;
        }

        /// <summary>
        /// IsWindowsPath keeps its default of false here, so the segments are joined with '/'.
        /// </summary>
        internal FileSharePath(IList<string> segments, bool wasLeadingEmptySegmentRemoved, bool wasTrailingEmptySegmentRemoved)
        {
            WasLeadingEmptySegmentRemoved = wasLeadingEmptySegmentRemoved;
            WasTrailingEmptySegmentRemoved = wasTrailingEmptySegmentRemoved;
            // This call must come after the flags are assigned, because BuildFromSegments reads
            // them.
            RecreatePathFromSegments(segments);
        }

        internal FileSharePath(IList<string> segments, bool isWindowsPath, bool wasLeadingEmptySegmentRemoved, bool wasTrailingEmptySegmentRemoved)
        {
            IsWindowsPath = isWindowsPath;
            WasLeadingEmptySegmentRemoved = wasLeadingEmptySegmentRemoved;
            WasTrailingEmptySegmentRemoved = wasTrailingEmptySegmentRemoved;
            RecreatePathFromSegments(segments);
        }


        /// <summary>
        /// For example, "/a/b/" splits into ["", "a", "b", ""] and comes back as ["a", "b"], with
        /// both flags now true. The flags are changed on this instance as a side effect.
        /// </summary>
        public IList<string> GetSegments()
        {
            IList<string> segments = SplitByPathSeparator();

            RemoveLeadingEmptyEntry(segments);

            RemoveTrailingEmptyEntry(segments);

            return segments;
        }


        void RecreatePathFromSegments(IList<string> segments)
        {
            Value = BuildFromSegments(segments);
        }

        string BuildFromSegments(IList<string> segments)
        {
            StringBuilder stringBuilder = new StringBuilder();

            if(WasLeadingEmptySegmentRemoved)
            {
                stringBuilder.Append(GetPathSeparator());
            }

            stringBuilder.Append(string.Join(GetPathSeparator().ToString(), segments));

            if(WasTrailingEmptySegmentRemoved)
            {
                stringBuilder.Append(GetPathSeparator());
            }
            return stringBuilder.ToString();
        }

        IList<string> SplitByPathSeparator()
        {
            // Value must not be null here; Split on a null string throws NullReferenceException.
            return Value.Split(GetPathSeparator()).ToList();
        }

        char GetPathSeparator()
        {
            return IsWindowsPath ? _WINDOWS_PATH_SEPARATOR : _PATH_SEPARATOR;
        }

        void RemoveLeadingEmptyEntry(IList<string> segments)
        {
            // Only one empty entry is removed, so "//a" yields ["", "a"]. The flag is only ever
            // set to true here and is never reset.
            if (segments.Count > 0 && segments.First() == string.Empty)
            {
                segments.RemoveAt(0);
                WasLeadingEmptySegmentRemoved = true;
            }
        }

        void RemoveTrailingEmptyEntry(IList<string> segments)
        {
            if (segments.Count > 0 && segments.Last() == string.Empty)
            {
                segments.RemoveAt(segments.Count - 1);
                WasTrailingEmptySegmentRemoved = true;
            }
        }
    }
}
