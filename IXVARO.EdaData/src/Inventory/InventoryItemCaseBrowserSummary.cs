/*
 * Init-only summary row for one inventory item. It combines file fields (name, size, hash,
 * category, level) with Edoc and Email author and date fields. Pid, InventoryPid and FamilyPid are
 * kept as separate ids.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory
{
    /// <summary>
    /// The debugger shows id, level and unquoted filename for quick inspection in lists.
    /// </summary>
    [DebuggerDisplay("{InventoryId}, Lvl:{Lvl} {Filename, nq}")]
    public sealed class InventoryItemCaseBrowserSummary
    {
        public string EdocAuthor { get; init; }

        public DateTime? EdocCreated { get; init; }

        public DateTime? EdocLastMod { get; init; }

        public string EmailFrom { get; init; }

        public DateTime? EmailReceived { get; init; }

        public DateTime? EmailSent { get; init; }

        public int FamilyPid { get; init; }

        public int FileCat { get; init; }

        public string Filename { get; init; }

        public bool HasChildren { get; init; }

        public string Hash { get; init; }

        public int InventoryId { get; init; }

        public int InventoryPid { get; init; }

        public int Lvl { get; init; }

        /// <summary>
        /// Held as an int here, whereas InventoryItem stores MetaType as a byte.
        /// </summary>
        public int MetaType { get; init; }

        public int Originator { get; init; }

        public int Pid { get; init; }

        public long Size { get; init; }
    }
}
