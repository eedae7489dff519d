/*
 * Holds the counts from one bulk tag creation, fixed at construction, and turns them into a
 * multi-line message for the user. Each note line is added only when its count is above zero, and
 * each starts with Environment.NewLine.
 */
using System;

namespace IXVARO.Eda.Tagging
{
    /// <summary>
    /// Summary of bulk tag creation. This data is exclusively for
    /// presentation purposes.
    /// </summary>
    public class AddBulkTagInfo
    {
        /// <summary>
        /// Internal, so only this assembly creates it; the getter-only properties keep the values
        /// fixed afterward.
        /// </summary>
        internal AddBulkTagInfo(int addedTagsCount, int tagCountOverMax,
            int tagsWithTruncatedTextCount, int duplicateTagsCount, int maxTagNameLength, int maximumTagsAllowed)
        {
            AddedTagsCount = addedTagsCount;
            TagCountOverMax = tagCountOverMax;
            TagsWithTruncatedTextCount = tagsWithTruncatedTextCount;
            DuplicateTagsCount = duplicateTagsCount;
            MaxTagNameLength = maxTagNameLength;
            MaximumTagsAllowed = maximumTagsAllowed;
        }

        public int AddedTagsCount { get; }

        /// <summary>
        /// A message that can be displayed to the user informing them of the operation.
        /// </summary>
        public string BulkOperationCompleteMessage
        {
            get
            {
                // N0 adds group separators with no decimals under the current culture; for
                // example, 1234 becomes "1,234" in an English culture.
                var message = $"{AddedTagsCount:N0} tags were imported.";
                if (TagCountOverMax > 0)
                {
                    // Chooses singular or plural wording: 1 gives "1 tag was not imported", and 3
                    // gives "3 tags were not imported".
                    var secondaryMessage = TagCountOverMax == 1 ? " was" : "s were";
                    message += Environment.NewLine + $"NOTE: Maximum number of tags ({MaximumTagsAllowed}) was exceeded, {TagCountOverMax} tag{secondaryMessage} not imported.";
                }
                if (TagsWithTruncatedTextCount > 0)
                {
                    var secondaryMessage = TagsWithTruncatedTextCount == 1 ? " was" : "s were";
                    message += Environment.NewLine + $"NOTE: {TagsWithTruncatedTextCount} tag{secondaryMessage} truncated, maximum characters allowed in a tag name is {MaxTagNameLength}.";
                }
                if (DuplicateTagsCount > 0)
                {
                    // Duplicates use whole format strings because both the noun and the verb
                    // phrase change; {0} receives the count.
                    var secondaryMessage = DuplicateTagsCount == 1 ? "NOTE: {0} tag was ignored because a tag with that name already exists." : "NOTE: {0} tags were ignored because tags with the same name already exist.";
                    message += Environment.NewLine + string.Format(secondaryMessage, DuplicateTagsCount);
                }
                return message;
            }
        }

        public int DuplicateTagsCount { get; }

        public int MaximumTagsAllowed { get; }

        public int MaxTagNameLength { get; }
        public int TagCountOverMax { get; }
        public int TagsWithTruncatedTextCount { get; }
    }
}
