/*
 * Marks an RTF document as compound when its raw bytes contain the embedded-object control words,
 * and always sets it as not encrypted. It then maps the remaining metadata through the base class,
 * logging rather than throwing when that mapping fails.
 */
using System;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;
using IXVARO.Dps.FormatHelpers;
using VELMELIA.Logging;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Meta
{
    /// <summary>
    /// Identifies metadata properties for RTF Format documents
    /// </summary>

    public class RtfMeta : MetadataMapperBase, IMetadataFormat
    {
        // binary object pattern
        private readonly byte[] _embedPattern = Encoding.ASCII.GetBytes("\\object\\objemb");

        // Identifies the properties of an RTF Doc
        public void ExtractMetadata(DpsDocument target, MetadataFlags metadataFlag, byte[] buffer = null)
        {
            // Errors while opening or scanning the stream are not caught here and reach the
            // caller.
            using (Stream rtfStream = FileExtensions.OpenRead(target.WorkingFile, buffer))
            {
                target.IsCompound = IsCompound(rtfStream);
                target.IsEncrypted = false;
            }

            try
            {
                ExtractMetadataMapper(target, metadataFlag, buffer);
            }
            catch (Exception xx)
            {
                Log.Warning($"Failed to extract metadata from RTF doc {target.FullPath }. {xx.ToLogMessage()}");
            }
        }


        /// <summary>
        /// Reads byte by byte, advancing a match index while bytes follow the pattern and resetting
        /// it to zero on any mismatch; the stream is read up to the first full match or to its end.
        /// </summary>
        private bool IsCompound(Stream rtfStream)
        {
            int patternStartAt = 0;
            int nextByte;
            while ((nextByte = rtfStream.ReadByte()) != -1)
            {
                if (nextByte == _embedPattern[patternStartAt])
                {
                    ++patternStartAt;
                }
                else
                {
                    patternStartAt = 0;
                }

                if (patternStartAt == _embedPattern.Length)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
