/*
 * Audit record of an action on a user. Its list of changes is kept in one Changes string, joined
 * with a vertical-tab separator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Id}, {Username, nq}")]
    public sealed class EdaUserAudit
    {
        private const string ChangesSeparator = "\u000b";

        public UserAuditAction Action { get; init; }

        /// <summary>
        /// This should NOT be worked with directly,
        /// use <see cref="GetChanges"/> and <see cref="SetChanges(IEnumerable{string})"/>
        /// </summary>
        public string Changes { get; set; }

        public int Id { get; init; }

        public string PerformedBy { get; init; }

        public DateTime PerformedOn { get; init; }

        public Guid UserId { get; init; }

        public string Username { get; init; }

        public IEnumerable<string> GetChanges()
        {
            // Empty pieces are dropped, so an empty Changes yields no items. Writing ["a","","b"]
            // reads back as ["a","b"], and an item containing the separator splits in two.
            return Changes.Split(new string[] { ChangesSeparator }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void SetChanges(IEnumerable<string> changes)
        {
            // The separator sits only between items, so one item is stored with no separator at
            // all.
            Changes = string.Join(ChangesSeparator, changes);
        }
    }
}
