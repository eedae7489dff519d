/*
 * Extracts the file embedded in an .mso package. Only the first entry of the package is examined.
 * If its bytes carry the compound file signature, the storage is opened, its embedding method is
 * detected, and extraction is handed to BiffExpander. Having no buffer or no method, or any
 * exception, gives false.
 */
namespace IXVARO.Dps.FormatHelpers
{
    using System;
    using System.IO;
    
    using Aspose.Email.Mapi;
    using IXVARO.Dps.Compound;

    using System.Linq;

    /// <summary>
    /// Uses Aspose.Email to read the storage held in an .mso package and extract the embedded file from it.
    /// </summary>
    public static class OleDataMso
    {
        public const string OleDataMsoFileName = "OleData.mso";

        public static bool TryConvert(Stream input, out EmbeddedFile result)
        {
            // Set before the try, so an early false still leaves callers a non-null, empty
            // EmbeddedFile.
            result = new EmbeddedFile();
            try
            {
                Byte[] buffer = InlineAttachmentExtractor.EnumerateMsoPackage(input).FirstOrDefault().Value;
                if(buffer != null && OleHelper.IsStructuredStorage(buffer)) {
                    using (MemoryStream s = new MemoryStream(buffer)) {
                        Independentsoft.IO.StructuredStorage.CompoundFile stg = new Independentsoft.IO.StructuredStorage.CompoundFile(s);
                        EmbeddingMethods embeddingMethod = CompoundExpanderBase.DetectEmbeddingMethod(stg.Root.DirectoryEntries, "");

                        if (embeddingMethod != EmbeddingMethods.None) 
                            return BiffExpander.TryExtractFromStorage(stg.Root.DirectoryEntries, out result, embeddingMethod);
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }
}
