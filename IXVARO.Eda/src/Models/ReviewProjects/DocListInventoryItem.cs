using System;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.FileIdentification;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    ///     Represents an item in a DocList view of inventory
    /// </summary>
    public class DocListInventoryItem
    {
        /// <summary>
        /// Copies every DocList column from the repository row so the model never holds a reference
        /// back to the data object; a field added to the row must also be copied here or it stays
        /// at its default.
        /// </summary>
        internal DocListInventoryItem(InventoryItemDocListObject inventoryItemDocListObject)
        {
            // Values are copied as they stand, with no null checks, so null strings and null dates
            // from the row pass straight through to callers.
            Attach = inventoryItemDocListObject.Attach;
            BCC = inventoryItemDocListObject.BCC;
            CC = inventoryItemDocListObject.CC;
            Content = inventoryItemDocListObject.Content;
            CreatedDate = inventoryItemDocListObject.CreatedDate;
            CustodianName = inventoryItemDocListObject.CustodianName;
            DocCategory = inventoryItemDocListObject.DocCategory;
            DocSubject = inventoryItemDocListObject.DocSubject;
            DocTitle = inventoryItemDocListObject.DocTitle;
            Domain = inventoryItemDocListObject.Domain;
            EmailSubject = inventoryItemDocListObject.EmailSubject;
            // FamilyCount counts direct descendants only, so it can be zero while HasChildren is
            // true only if deeper levels are counted elsewhere; the two are copied independently
            // and never reconciled here.
            FamilyCount = inventoryItemDocListObject.FamilyCount;
            FileCat = inventoryItemDocListObject.FileCat;
            Filename = inventoryItemDocListObject.Filename;
            FileTypeDescription = inventoryItemDocListObject.FileTypeDescription;
            FileTypeId = inventoryItemDocListObject.FileTypeId;
            From = inventoryItemDocListObject.From;
            HasChildren = inventoryItemDocListObject.HasChildren;
            InventoryItemId = inventoryItemDocListObject.InventoryItemId;
            InventoryPid = inventoryItemDocListObject.InventoryPid;
            IsEdoc = inventoryItemDocListObject.IsEdoc;
            IsEmail = inventoryItemDocListObject.IsEmail;
            LastModDate = inventoryItemDocListObject.LastModDate;
            // Lvl counts ancestors, so a top-level item has Lvl 0 and Pid 0, while InventoryPid
            // still names the family root.
            Lvl = inventoryItemDocListObject.Lvl;
            ParentCat = inventoryItemDocListObject.ParentCat;
            Pid = inventoryItemDocListObject.Pid;
            Received = inventoryItemDocListObject.Received;
            Sent = inventoryItemDocListObject.Sent;
            Size = inventoryItemDocListObject.Size;
            To = inventoryItemDocListObject.To;
            Uuid = inventoryItemDocListObject.Uuid;
        }

        /// <summary>
        ///     Attachments of the given item
        /// </summary>
        public string Attach { get; internal set; }

        /// <summary>
        ///     BCC recipients
        /// </summary>
        public string BCC { get; internal set; }

        /// <summary>
        ///     CC recipients
        /// </summary>
        public string CC { get; internal set; }

        /// <summary>
        ///     Content
        /// </summary>
        public string Content { get; internal set; }

        /// <summary>
        ///     Created date
        /// </summary>
        public DateTime? CreatedDate { get; internal set; }

        /// <summary>
        ///     Custodian of the email
        /// </summary>
        public string CustodianName { get; internal set; }

        /// <summary>
        ///     Document category
        /// </summary>
        public string DocCategory { get; internal set; }

        /// <summary>
        ///     Document subject
        /// </summary>
        public string DocSubject { get; internal set; }

        /// <summary>
        ///     Document title
        /// </summary>
        public string DocTitle { get; internal set; }

        /// <summary>
        ///     eDiscovery Project Name.
        /// </summary>
        public string Domain { get; internal set; }

        /// <summary>
        ///     Email subject
        /// </summary>
        public string EmailSubject { get; internal set; }

        /// <summary>
        ///     Number of direct descendants
        /// </summary>
        public int FamilyCount { get; internal set; }

        /// <summary>
        ///     File category
        /// </summary>
        public FileCategory FileCat { get; internal set; }

        /// <summary>
        ///     Document filename
        /// </summary>
        public string Filename { get; internal set; }

        /// <summary>
        ///     File type description
        /// </summary>
        public string FileTypeDescription { get; internal set; }

        /// <summary>
        ///     Unique identifier of the file type
        /// </summary>
        public int FileTypeId { get; internal set; }

        /// <summary>
        ///     From
        /// </summary>
        public string From { get; internal set; }

        /// <summary>
        ///     Indicates if there are any descendants of this item.
        /// </summary>
        public bool HasChildren { get; internal set; }

        /// <summary>
        ///     Unique identifier of the item
        /// </summary>
        public int InventoryItemId { get; internal set; }

        /// <summary>
        ///     The massive 32-bit meaningless inventory ID that represents the root of a family.
        /// </summary>
        public int InventoryPid { get; internal set; }

        /// <summary>
        ///     Indicates if the item is an electroic document
        /// </summary>
        public bool IsEdoc { get; internal set; }

        /// <summary>
        ///     Indicates if the item is an email
        /// </summary>
        public bool IsEmail { get; internal set; }

        /// <summary>
        ///     Last modified date
        /// </summary>
        public DateTime? LastModDate { get; internal set; }

        /// <summary>
        ///     Number of ancestors of the given item
        /// </summary>
        public int Lvl { get; internal set; }

        /// <summary>
        ///     Parent category
        /// </summary>
        public FileCategory ParentCat { get; internal set; }

        /// <summary>
        ///     Unique identifier of the parent document or 0 if this is a top-level item.
        /// </summary>
        public int Pid { get; internal set; }

        /// <summary>
        ///     Received date
        /// </summary>
        public DateTime? Received { get; internal set; }

        /// <summary>
        ///     Sent date
        /// </summary>
        public DateTime? Sent { get; internal set; }

        /// <summary>
        ///     Size of the document
        /// </summary>
        public int Size { get; internal set; }

        /// <summary>
        ///     To
        /// </summary>
        public string To { get; internal set; }

        /// <summary>
        ///     The Tivoli ID or eDiscovery DMS ID of the matter to which this document belongs.
        /// </summary>
        public string Uuid { get; internal set; }

        /// <summary>
        /// Factory wrapper over the internal constructor, so code outside this assembly cannot
        /// build items and every item comes from a repository row.
        /// </summary>
        internal static DocListInventoryItem Create(InventoryItemDocListObject inventoryItemDocListObject)
        {
            return new DocListInventoryItem(inventoryItemDocListObject);
        }
    }
}
