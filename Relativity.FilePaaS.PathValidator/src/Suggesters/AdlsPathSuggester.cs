using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Relativity.FilePaaS.PathValidator.Exceptions;
using Relativity.FilePaaS.PathValidator.Models;
using Relativity.FilePaaS.PathValidator.Validators;

namespace Relativity.FilePaaS.PathValidator.Suggesters
{
    /// <summary>
    /// Suggests a path that passes <see cref="AdlsValidators"/>: each broken segment gets its bad
    /// characters and trailing dots replaced with <see cref="ValidatorConsts.REPLACEMENT_CHARACTER"/>
    /// and is cut to the segment length; a taken name gets a " (n)" counter before its extension.
    /// </summary>
    public class AdlsPathSuggester : ICompositePathSuggester, IPathSuggester, INameConflictSuggester
    {
        /// <summary>
        /// Matches a name that already ends in " (n)", so "a (2)" becomes "a (3)" rather than "a
        /// (2) (1)".
        /// </summary>
        private static readonly Regex _COUNTER = new Regex(@"^(?<name>.*) \((?<n>\d+)\)$");
        private readonly AdlsValidators _validators = new AdlsValidators();

        public FileSharePath SuggestValid(FileSharePath fileSharePath)
        {
            // An already valid path comes back as the same instance.
            return SuggestValid(fileSharePath, _validators.TryValidate(fileSharePath));
        }

        public FileSharePath SuggestValid(FileSharePath fileSharePath, PathValidationResult validationResult)
        {
            if (validationResult.IsValid)
            {
                return fileSharePath;
            }

            IList<string> segments = fileSharePath.GetSegments();
            char foreignSeparator = fileSharePath.IsWindowsPath ? '/' : '\\';
            // Distinct fixes a segment broken by several rules only once. Whole-path violations
            // have no segment and are not fixed here; Rebuild throws if they still hold.
            foreach (int index in validationResult.Violations.Where(v => v.Segment != null).Select(v => v.Segment.Index).Distinct())
            {
                segments[index] = FixSegment(segments[index], foreignSeparator);
            }

            return Rebuild(fileSharePath, segments);
        }

        public FileSharePath SuggestValid(FileSharePath fileSharePath, PathSegment invalidSegment)
        {
            IList<string> segments = fileSharePath.GetSegments();
            segments[invalidSegment.Index] = NextName(segments[invalidSegment.Index], invalidSegment.Index == segments.Count - 1);
            return Rebuild(fileSharePath, segments);
        }

        public FileSharePath SuggestNewWhenPreviousAlreadyTaken(FileSharePath previousSuggestion)
        {
            IList<string> segments = previousSuggestion.GetSegments();
            // Last throws on a path with no segments.
            return SuggestValid(previousSuggestion, new PathSegment(segments.Last(), segments.Count - 1));
        }

        private static string FixSegment(string segment, char foreignSeparator)
        {
            if (segment.Length == 0)
            {
                // An inner empty segment becomes the replacement character so it is no longer
                // empty.
                return ValidatorConsts.REPLACEMENT_CHARACTER;
            }

            var builder = new StringBuilder();
            for (int i = 0; i < segment.Length; i++)
            {
                // A valid surrogate pair is copied whole. A lone surrogate falls through to
                // IsUnsupportedCharacter, which replaces it.
                if (char.IsHighSurrogate(segment[i]) && i + 1 < segment.Length && char.IsLowSurrogate(segment[i + 1]))
                {
                    builder.Append(segment[i]).Append(segment[++i]);
                }
                else if (AdlsValidators.IsUnsupportedCharacter(segment[i], foreignSeparator))
                {
                    builder.Append(ValidatorConsts.REPLACEMENT_CHARACTER);
                }
                else
                {
                    builder.Append(segment[i]);
                }
            }

            string fixedSegment = builder.ToString();
            if (fixedSegment.Length > AdlsValidators.MAX_SEGMENT_LENGTH)
            {
                fixedSegment = fixedSegment.Substring(0, AdlsValidators.MAX_SEGMENT_LENGTH);
            }

            // Trailing dots (and the reserved "." and "..") become replacement characters.
            int kept = fixedSegment.TrimEnd('.').Length;
            // Dots are handled after the cut, so a dot exposed by the cut is caught too. For "a.."
            // kept is 1, giving "a" and two replacement characters.
            return fixedSegment.Substring(0, kept) + string.Concat(Enumerable.Repeat(ValidatorConsts.REPLACEMENT_CHARACTER, fixedSegment.Length - kept));
        }

        private static string NextName(string segment, bool isLastSegment)
        {
            // Only the last segment is treated as having an extension. dot > 0 means ".config" has
            // none, while "report.pdf" becomes "report (1).pdf".
            int dot = isLastSegment ? segment.LastIndexOf('.') : -1;
            string name = dot > 0 ? segment.Substring(0, dot) : segment;
            string extension = dot > 0 ? segment.Substring(dot) : string.Empty;

            int counter = 1;
            Match match = _COUNTER.Match(name);
            if (match.Success)
            {
                name = match.Groups["name"].Value;
                counter = int.Parse(match.Groups["n"].Value) + 1;
            }

            string suffix = $" ({counter})";
            // With suffix " (1)" and extension ".pdf", both 4 characters, the name keeps at most
            // 255 - 8 = 247 characters.
            int room = AdlsValidators.MAX_SEGMENT_LENGTH - suffix.Length - extension.Length;
            if (name.Length > room)
            {
                name = name.Substring(0, room);
            }

            return name + suffix + extension;
        }

        private static FileSharePath Rebuild(FileSharePath original, IList<string> segments)
        {
            var suggestion = new FileSharePath(segments, original.IsWindowsPath, original.WasLeadingEmptySegmentRemoved, original.WasTrailingEmptySegmentRemoved);
            // The length is checked on the rebuilt Value, including any restored leading and
            // trailing separators.
            if (suggestion.Value.Length > AdlsValidators.MAX_FULL_PATH_LENGTH || segments.Count > AdlsValidators.MAX_SEGMENT_COUNT)
            {
                throw new SuggestedPathTooLongException($"The suggested path is longer than {AdlsValidators.MAX_FULL_PATH_LENGTH} characters or {AdlsValidators.MAX_SEGMENT_COUNT} segments.");
            }

            return suggestion;
        }
    }
}
