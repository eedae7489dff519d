/*
 * Parses one packed attachment string once, through AttachRecord.ParseAttachData, and copies the
 * parsed names, export numbers, parent and range into read-only properties, so every value is
 * fixed at construction.
 */
using EdaIntegrationContract.Document;
using IXVARO.EdaData.Exports;
using System.Collections.Generic;

namespace Ixvaro.EdaIntegration.Document
{
    public class AttachmentMetadata : IAttachmentMetadata
    {
        public AttachmentMetadata(string attachData)
        {
            var data = AttachRecord.ParseAttachData(attachData);
            this.AttachmentNames = data.AttachNamesCollection;
            this.AttachmentExportNumbers = data.AttachNumbersCollection;
            this.AttachmentParentExportNumber = data.AttachParent;
            // The range arrives as a single string, while names and export numbers stay
            // collections.
            this.AttachmentRangeExportNumbers = data.AttachRange;
        }

        public ICollection<string> AttachmentExportNumbers { get; }
        public ICollection<string> AttachmentNames { get; }
        public string AttachmentParentExportNumber { get; }
        public string AttachmentRangeExportNumbers { get; }
    }
}
