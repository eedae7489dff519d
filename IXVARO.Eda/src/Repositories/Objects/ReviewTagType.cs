using System.ComponentModel;

namespace IXVARO.Eda.Repositories.Objects
{
    /// <summary>
    /// Stored as a byte; values start at 1, so 0 matches neither tag type.
    /// </summary>
    internal enum ReviewTagType : byte
    {
        /// <summary>
        /// Reviewers may only choose to add a single Primary tag to a Document.
        /// </summary>
        [Description(@"Primary Tag")]
        PrimaryTag = 1,
        /// <summary>
        /// Reviewers may choose to add multiple Optional Tags to a Document.
        /// </summary>
        [Description(@"Optional Tag")]
        OptionalTag = 2,
    }
}
