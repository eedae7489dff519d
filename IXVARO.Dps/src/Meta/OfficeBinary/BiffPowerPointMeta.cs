/*
 * Reads metadata from binary PowerPoint files with Aspose.Slides and falls back to BiffGenericMeta
 * when that fails. The encryption check runs once per document and stores its result in
 * target.IsEncrypted; extraction stops early when this check finds encryption, and the stream is
 * rewound before the mapper reads it.
 */
using System;
using System.IO;
using Aspose.Slides;
using VELMELIA.Logging;
using IXVARO.Dps.Compound;
using IXVARO.Dps.Content;
using IXVARO.Dps.Decryption;
using IXVARO.FileIdentification;

namespace IXVARO.Dps.Meta.OfficeBinary
{
    public class BiffPowerPointMeta : BiffMetaBase
    {
        private readonly PowerPointDecryptor decryptor;

        /// <summary>
        /// Runs once, before the type is first used, so the Aspose.Slides license is set before any
        /// extraction.
        /// </summary>
        static BiffPowerPointMeta()
        {
            using (var file = Util.GetAsposeLicenseStream())
            {
                new License().SetLicense(file);
            }
        }

        public BiffPowerPointMeta()
        {
            this.decryptor = new PowerPointDecryptor();
        }

        public override void ExtractBiffMetadata(Stream inputStream, DpsDocument target, MetadataFlags metadataFlags)
        {
            if (TargetIsEncrypted(inputStream, target)) return;

            // Start at the beginning of the stream
            inputStream.Seek(0, SeekOrigin.Begin);

            // If our input stream is a memory stream, we can avoid an additional file copy and save some IO
            try
            {
                var ms = inputStream as MemoryStream;
                if (ms != null)
                {
                    // ToArray copies the whole buffer regardless of Position, so the mapper gets
                    // every byte of the memory stream.
                    ExtractMetadataMapper(target, metadataFlags, ms.ToArray());
                }
                else
                {
                    ExtractMetadataMapper(target, metadataFlags, null);
                }
            }
            catch (Exception ex)
            {
                // An exception on a document already marked encrypted is only logged; otherwise
                // BiffGenericMeta gets the same stream as a second attempt.
                if (target.IsEncrypted == true)
                {
                    var encMsg = "Error extracting Biff metadata from " + target.FullPath +
                                 ", possibly due to doc being encrypted. " + ex.ToLogMessage();
                    Log.Warning(encMsg);
                }
                else
                {
                    var msg = "Error extracting Biff metadata from " + target.FullPath +
                              ", possibly due to Aspose not supporting PPT before 2003. " +
                              "Trying NPOI. Error: " + ex.ToLogMessage();
                    Log.Warning(msg);
                    new BiffGenericMeta().ExtractBiffMetadata(inputStream, target, metadataFlags);
                }
            }
        }

        public override bool IsCompound(Stream inputStream)
        {
            return BiffPptExpander.IsCompound(inputStream);
        }

        private bool TargetIsEncrypted(Stream inputStream, DpsDocument target)
        {
            // A value set earlier, even true, returns false here so extraction continues; true is
            // returned only when this call itself detects encryption.
            if (target.IsEncrypted.HasValue) return false;

            target.IsEncrypted = decryptor.IsEncrypted(inputStream);
            return target.IsEncrypted.Value;
        }
    }
}
