/*
 * Represents one exported document. The Document base class builds the shared document data from
 * the inventory, content, email and appointment records, and this constructor adds the values
 * recorded for this export item.
 */
using EdaIntegrationContract.Document;
using EdaIntegrationContract.EmailThreading;
using EdaIntegrationContract.Exports;
using EdaIntegrationContract.NearDuplicate;
using Ixvaro.EdaIntegration.Document;
using IXVARO.EdaData.Contents;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Inventory;
using System;
using System.Collections.Generic;

namespace Ixvaro.EdaIntegration.Exports
{
    internal class ExportDocument : Document.Document, IExportDocument
    {
        internal ExportDocument(ExportItem exportItem, ContentItem contentItem,
            EDocument edoc, InventoryItem inventoryItem, Email email, EmailAppointment appointment, string caseHomeDir)
            : base(inventoryItem, contentItem, edoc, email, appointment, caseHomeDir)
        {
            ExportNativeFileTitle = exportItem.ExportNativeFileTitle;
            // A missing native file size becomes 0.
            ExportNativeFileSize = exportItem.NativeFileSize.GetValueOrDefault();
            ExportNumber = exportItem.ExportNumber;
            ExportPath = exportItem.ExportPath;
            ExportTextFileTitle = exportItem.ExportTextFileTitle;
            // Languages are stored as one semicolon-separated string, so "en;fr" becomes two
            // entries. A null or blank value gives an empty array instead of a single empty entry.
            Languages = string.IsNullOrWhiteSpace(exportItem.LangData) ? Array.Empty<string>() : exportItem.LangData.Split(';');
            AttachData = exportItem.AttachData;
            DupData = exportItem.DupData;
        }

        /// <summary>
        /// The constructor does not fill the metadata properties; they stay null unless assigned
        /// after construction.
        /// </summary>
        public IAttachmentMetadata AttachmentMetadata { get; set; }

        public IDupeMetadata DuplicateMetadata { get; set; }

        public IEmailThreadMetadata EmailThreadingMetadata { get; set; }

        public string ExportNativeFileTitle { get; set; }

        public long ExportNativeFileSize { get; private set; }

        public string ExportNumber { get; set; }

        public string ExportPath { get; set; }

        public string ExportTextFileTitle { get; set; }

        public IEnumerable<string> Languages { get; set; }

        public INearDupeMetadata NearDuplicateMetadata { get; set; }

        /// <summary>
        /// Raw attachment and duplicate strings from the export item, exposed only inside this
        /// assembly.
        /// </summary>
        internal string AttachData { get; }

        internal string DupData { get; }
    }
}
