/*
 * Reads metadata from binary Word files with Aspose.Words, choosing by encryption state:
 * encryption detected here stops extraction, encryption known beforehand goes to BiffGenericMeta,
 * and otherwise the Aspose mapper runs. A wrong password marks the document encrypted without a
 * fallback; any other Aspose failure rewinds the stream and retries with BiffGenericMeta.
 */
using System;
using System.IO;
using Aspose.Words;
using VELMELIA.Logging;
using IXVARO.Dps.Content;
using IXVARO.Dps.Decryption;

namespace IXVARO.Dps.Meta.OfficeBinary
{
    /// <summary>
    ///     Takes in raw MS Word data in the form of a stream and extracts information from it
    /// </summary>
    public class BiffWordMeta : BiffMetaBase
    {
        private readonly WordDecryptor _decryptor;

        static BiffWordMeta()
        {
            using (var file = Util.GetAsposeLicenseStream())
            {
                new License().SetLicense(file);
            }
        }

        public BiffWordMeta()
        {
            _decryptor = new WordDecryptor();
        }

        public override void ExtractBiffMetadata(Stream inputStream, DpsDocument target, MetadataFlags metadataFlags)
        {
            // Detection runs only when the state is unknown; returning right after a positive
            // result means the generic branch below is reached only for documents marked encrypted
            // before this call.
            if (!target.IsEncrypted.HasValue)
            {
                target.IsEncrypted = _decryptor.IsEncrypted(inputStream);
                if (target.IsEncrypted.Value) return;
            }

            // Use NPOI meta for encrypted documents, otherwise try Aspose
            if (target.IsEncrypted.Value)
            {
                new BiffGenericMeta().ExtractBiffMetadata(inputStream, target, metadataFlags);
            }
            else
            {
                try
                {
                    // If our input stream is a memory stream, we can avoid an additional file copy and save some IO
                    var ms = inputStream as MemoryStream;
                    if (ms != null)
                    {
                        ExtractMetadataMapper(target, metadataFlags, ms.ToArray());
                    }
                    else
                    {
                        ExtractMetadataMapper(target, metadataFlags, null);
                    }
                }
                catch (IncorrectPasswordException ex)
                {
                    Log.Warning("Unable to extract metadata from " + target.FullPath + " due to incorrect password. " +
                                ex.ToLogMessage());
                    // No fallback follows; later calls with the same target take the encrypted
                    // branch because IsEncrypted now holds true.
                    target.IsEncrypted = true;
                }
                catch (Exception ex)
                {
                    Log.Warning("Unable to extract metadata from " + target.FullPath + ", trying NPOI. Error: " +
                                ex.ToLogMessage());
                    // Rewinds so the fallback reads from the start after Aspose has consumed the
                    // stream.
                    inputStream.Seek(0, SeekOrigin.Begin);
                    new BiffGenericMeta().ExtractBiffMetadata(inputStream, target, metadataFlags);
                }
            }
        }

        /// <summary>
        /// Comments are found with a deep search, so a comment anywhere in the node tree sets
        /// HasComments; HasRevisions maps straight to HasTrackedChanges.
        /// </summary>
        private static void ExtractExtendedMetadata(DpsDocument target, Document asposeDoc)
        {
            target.HasTrackedChanges = asposeDoc.HasRevisions;
            var comments = asposeDoc.GetChildNodes(NodeType.Comment, true);
            target.HasComments = (comments.Count > 0);
        }
    }
}
