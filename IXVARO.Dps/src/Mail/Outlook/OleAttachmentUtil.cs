/*
 * Extracts the payload of an OLE attachment and derives a display name for it, starting from
 * either a parsed structured-storage object or its raw bytes. When only bytes are given,
 * CreateStorage builds a detached Storage holding the root entries, so both routes work on the
 * same shape.
 */
using Independentsoft.IO.StructuredStorage;
using IXVARO.Dps.Compound;
using IXVARO.Dps.FormatHelpers;
using System.IO;
using Stream = System.IO.Stream;

namespace IXVARO.Dps.Mail.Outlook
{
    public static class OleAttachmentUtil
    {
        /// <summary>
        /// A non-null storage takes precedence over storageBuffer. If BiffExpander recognizes an
        /// embedded file, its bytes are written. Otherwise the storage is added under the root of a
        /// new compound file, or the buffer is opened as one, and the normalized compound bytes are
        /// written. When neither yields data, nothing is written.
        /// </summary>
        public static void ExtractOleAttachment(Storage storage, byte[] storageBuffer, Stream targetStream)
        {
            // First attempt - treat it as buffer.
            if (BiffExpander.TryExtractFromStorage((storage ?? CreateStorage(storageBuffer)), out EmbeddedFile ef))
            {
                targetStream.Write(ef.Data, 0, ef.Data.Length);
            }
            else
            {
                byte[] data = null;
                if (storage != null)
                {
                    var compoundFile = new Independentsoft.IO.StructuredStorage.CompoundFile();
                    compoundFile.Root.DirectoryEntries.Add(storage);
                    data = OleHelper.NormalizeStorage(compoundFile);
                }
                else if (storageBuffer != null)
                {
                    using (var ms = new MemoryStream(storageBuffer))
                    {
                        var compoundFile = new Independentsoft.IO.StructuredStorage.CompoundFile(ms);
                        data = OleHelper.NormalizeStorage(compoundFile);
                    }
                }
                if (data != null)
                {
                    targetStream.Write(data, 0, data.Length);
                }
            }
        }

        public static string GetNameForOleAttachment(Storage storage, byte[] storageBuffer)
        {
            if (storage == null)
            {
                storage = CreateStorage(storageBuffer);
            }
            // An Ole10Package supplies its own file title. Any other embedding, or a package that
            // fails to parse, falls back to a title derived from the CompObj ProgId.
            if (CompoundExpanderBase.DetectEmbeddingMethod(storage.DirectoryEntries, "") == EmbeddingMethods.Ole10Package
                && Ole10Package.TryParse(storage, out Ole10Package pack))
            {
                return pack.FileTitle;
            }
            return CompoundExpanderBase.GetDefaultFileTitleFromProgId(
                OleHelper.GetProgIdFromCompObj(storage.DirectoryEntries), "");
        }

        private static Storage CreateStorage(byte[] storageBuffer)
        {
            RootDirectoryEntry parent;
            using (var ms = new MemoryStream(storageBuffer))
            {
                new Independentsoft.IO.StructuredStorage.CompoundFile(ms);
            }
            parent = OleHelper.GetRootStorage(storageBuffer);
            var storage = new Storage();
            storage.DirectoryEntries.AddRange(parent.DirectoryEntries);
            return storage;
        }
    }
}
