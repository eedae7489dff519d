/*
 * Extracts Exif metadata into a DpsDocument through the shared mapping layer in
 * MetadataMapperBase, but only when the ExifMetadata flag is set.
 */
using System;
using System.Linq;
using VELMELIA.Logging;
using IXVARO.FileIdentification;
using IXVARO.Dps.Decryption;

namespace IXVARO.Dps.Meta
{
    public class ExifMeta : MetadataMapperBase, IMetadataFormat
    {
        #region Public Methods
        public void ExtractMetadata(DpsDocument target, MetadataFlags metadataFlag, byte[] buffer = null)
        {
            if (!metadataFlag.ExifMetadata) return;

            try
            {
                // extract metadata using the the filemeta extractor
                ExtractMetadataMapper(target, metadataFlag, buffer);
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and not rethrown, so a bad Exif block leaves the
                // document partly filled instead of stopping extraction.
                VELMELIA.Logging.Log.Warning("Error extracting Exif metadata from " + target.FullPath + ". " + ex.ToLogMessage(20));
            }
        }
        #endregion
    }
}
