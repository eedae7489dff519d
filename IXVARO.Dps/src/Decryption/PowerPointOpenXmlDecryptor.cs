using System;
using System.IO;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;

namespace IXVARO.Dps.Decryption
{
    public class PowerPointOpenXmlDecryptor : OpenXmlDecryptor
    {
        /// <summary>
        /// Takes the last-saved time from the summary information that the protected container
        /// keeps beside the encrypted package, read from the still-encrypted source. Leaves the
        /// document's dates alone when the container holds no such time.
        /// </summary>
        public void HackFixLastModDate(DpsDocument doc, Stream encryptedStream)
        {
            if (!IsCompoundFile(encryptedStream))
                return;
            var root = new POIFSFileSystem(encryptedStream).Root;
            if (!root.HasEntry(SummaryInformation.DEFAULT_STREAM_NAME))
                return;

            using (var summaryStream = root.CreateDocumentInputStream(SummaryInformation.DEFAULT_STREAM_NAME))
            {
                var summary = new SummaryInformation(PropertySetFactory.Create(summaryStream));
                var lastSaved = summary.LastSaveDateTime;
                if (lastSaved.HasValue && lastSaved.Value > DateTime.MinValue)
                {
                    doc.UpdateLastMod(lastSaved.Value.ToUniversalTime(), DocDateSource.Metadata, doc.Created != DateTime.MinValue, true);
                }
            }
        }
    }
}
