/*
 * Carries one row of item data: email header fields, document metadata, dates, file type details
 * and family and hierarchy values. Every setter is internal, so instances are filled within this
 * assembly and read-only outside it. The date properties are nullable, so a missing date stays
 * null rather than becoming DateTime.MinValue.
 */
using IXVARO.FileIdentification;
using System;

namespace IXVARO.Eda.Repositories.Objects
{
    /// <summary>
    /// A service model used for returning a list of <see cref="Inventory.InventoryItem"/>s to view in the Tag completion UI
    /// </summary>
    internal class InventoryItemDocListObject
    {
        public string Attach { get; internal set; }

        public string BCC { get; internal set; }

        public string CC { get; internal set; }

        public string Content { get; internal set; }

        public DateTime? CreatedDate { get; internal set; }

        public string CustodianName { get; internal set; }

        public string DocCategory { get; internal set; }

        public string DocSubject { get; internal set; }

        public string DocTitle { get; internal set; }

        public string Domain { get; internal set; }

        public string EmailSubject { get; internal set; }

        public int FamilyCount { get; internal set; }

        /// <summary>
        /// Uses the FileCategory enum from IXVARO.FileIdentification, as does ParentCat below.
        /// </summary>
        public FileCategory FileCat { get; internal set; }

        public string Filename { get; internal set; }

        public string FileTypeDescription { get; internal set; }

        public int FileTypeId { get; internal set; }

        public string From { get; internal set; }

        public bool HasChildren { get; internal set; }

        public int InventoryItemId { get; internal set; }

        public int InventoryPid { get; internal set; }

        public bool IsEdoc { get; internal set; }

        public bool IsEmail { get; internal set; }

        public DateTime? LastModDate { get; internal set; }

        public int Lvl { get; internal set; }

        public FileCategory ParentCat { get; internal set; }

        public int Pid { get; internal set; }

        public DateTime? Received { get; internal set; }

        public DateTime? Sent { get; internal set; }

        /// <summary>
        /// Stored as an int, so it cannot hold a size above int.MaxValue.
        /// </summary>
        public int Size { get; internal set; }

        public string To { get; internal set; }

        public string Uuid { get; internal set; }
    }
}
