using System;
using System.Collections.Generic;
using System.Linq;
using Relativity.FilePaaS.PathValidator.Models;

namespace Relativity.FilePaaS.PathValidator.Validators
{
    /// <summary>
    /// The naming rules of Azure Data Lake Storage (hierarchical blob storage) applied together:
    /// characters, Unicode, segment and full path length, segment count, reserved names and
    /// trailing dots.
    /// </summary>
    public class AdlsValidators : ICompositePathValidator
    {
        /// <summary>
        /// The suggester also uses these limits to cut and check its suggestions.
        /// </summary>
        public const int MAX_FULL_PATH_LENGTH = 1024;
        public const int MAX_SEGMENT_LENGTH = 255;
        public const int MAX_SEGMENT_COUNT = 254;

        /// <summary>
        /// Compared against the whole segment, so "a." is not reserved and is reported as a
        /// trailing dot instead.
        /// </summary>
        private static readonly string[] _RESERVED_NAMES = { ".", ".." };

        /// <summary>
        /// C1 controls and noncharacters that the storage service refuses in a name.
        /// </summary>
        private static readonly char[] _UNSUPPORTED_UNICODE = { '\u0081', '\u008D', '\u008F', '\u0090', '\u009D', '\uFFFE', '\uFFFF' };

        public void Validate(string path, bool isWindowsPath = false)
        {
            Validate(new FileSharePath(path, isWindowsPath));
        }

        public PathValidationResult TryValidate(string path, bool isWindowsPath = false)
        {
            return TryValidate(new FileSharePath(path, isWindowsPath));
        }

        public void Validate(FileSharePath fileSharePath)
        {
            PathValidationResult result = TryValidate(fileSharePath);
            if (!result.IsValid)
            {
                throw new ArgumentException($"'{fileSharePath.Value}': {result}", nameof(fileSharePath));
            }
        }

        public PathValidationResult TryValidate(FileSharePath fileSharePath)
        {
            // A null path or null Value throws rather than returning a result.
            if (fileSharePath?.Value == null)
            {
                throw new ArgumentNullException(nameof(fileSharePath));
            }

            var result = new PathValidationResult();
            // One empty entry is trimmed at each end, so "/a/b/" is not flagged for empty
            // segments.
            IList<string> segments = fileSharePath.GetSegments();

            // Measured on Value as given, separators included.
            if (fileSharePath.Value.Length > MAX_FULL_PATH_LENGTH)
            {
                result.AddViolation(ViolationRule.FullPathLength, null);
            }

            if (segments.Count > MAX_SEGMENT_COUNT)
            {
                result.AddViolation(ViolationRule.SegmentCount, null);
            }

            // On a Windows path '\' separates segments, so a '/' inside a segment is a separator
            // the storage service would split on.
            char foreignSeparator = fileSharePath.IsWindowsPath ? '/' : '\\';
            for (int i = 0; i < segments.Count; i++)
            {
                ValidateSegment(new PathSegment(segments[i], i), foreignSeparator, result);
            }

            return result;
        }

        private static void ValidateSegment(PathSegment segment, char foreignSeparator, PathValidationResult result)
        {
            string value = segment.Value;
            if (value.Length == 0)
            {
                // An inner empty segment ("a//b") would be a nameless directory.
                result.AddViolation(ViolationRule.SegmentLength, segment);
                // An empty segment can break no other rule, so checking stops here.
                return;
            }

            if (value.Length > MAX_SEGMENT_LENGTH)
            {
                result.AddViolation(ViolationRule.SegmentLength, segment);
            }

            // "." and ".." also end in a dot; the else-if reports only ReservedName for them.
            if (_RESERVED_NAMES.Contains(value))
            {
                result.AddViolation(ViolationRule.ReservedName, segment);
            }
            else if (value.EndsWith(".", StringComparison.Ordinal))
            {
                result.AddViolation(ViolationRule.TrailingDot, segment);
            }

            if (value.IndexOf(foreignSeparator) >= 0)
            {
                result.AddViolation(ViolationRule.PathSeparatorCharacter, segment);
            }

            // ASCII control characters U+0000 to U+001F and DEL.
            if (value.Any(c => c < '\u0020' || c == '\u007F'))
            {
                result.AddViolation(ViolationRule.UnsupportedCharacter, segment);
            }

            if (value.Any(IsUnsupportedUnicode))
            {
                result.AddViolation(ViolationRule.UnsupportedUnicodeCharacter, segment);
            }

            if (HasUnpairedSurrogate(value))
            {
                result.AddViolation(ViolationRule.UnsupportedUtf32Character, segment);
            }
        }

        /// <summary>
        /// Must reject the same characters ValidateSegment does, or a suggestion can fail
        /// validation again. Any surrogate counts here, because callers copy valid pairs before
        /// asking.
        /// </summary>
        internal static bool IsUnsupportedCharacter(char c, char foreignSeparator)
        {
            return c < '\u0020' || c == '\u007F' || c == foreignSeparator || char.IsSurrogate(c) || IsUnsupportedUnicode(c);
        }

        private static bool IsUnsupportedUnicode(char c)
        {
            // U+FDD0 to U+FDEF is the noncharacter range.
            return _UNSUPPORTED_UNICODE.Contains(c) || (c >= '\uFDD0' && c <= '\uFDEF');
        }

        internal static bool HasUnpairedSurrogate(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                // A high surrogate followed by a low one is a valid pair and both are skipped. A
                // lone low surrogate, or a high one at the end, returns true.
                if (char.IsHighSurrogate(value[i]) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
                {
                    i++;
                }
                else if (char.IsSurrogate(value[i]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
