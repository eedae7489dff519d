namespace IXVARO.Dps.FormatHelpers {
    using System;
    using System.IO;
    using System.Text;

    using Independentsoft.IO.StructuredStorage;

    using VELMELIA.GenUtils.Windows;

    using Stream = Independentsoft.IO.StructuredStorage.Stream;

    public class Ole10Package {
        public String FileTitle {
            get {
                String title = Label;
                // If Label already has an extension it is returned unchanged; otherwise FileName's
                // result replaces it, unless that result is blank, in which case Label is kept.
                if (String.IsNullOrEmpty(FileExtensions.GetFileExtensionSafe(title))) {
                    String fileName = FileExtensions.GetFileNameSafe(FileName);
                    if (!String.IsNullOrWhiteSpace(fileName))
                        title = fileName;
                }
                return title;
            }
        }
        public String Label { get; set; }
        public String FileName { get; set; }
        public String TempFileName { get; set; }
        public Byte[] Data { get; set; }
        public Boolean IsLinked { get; set; }

        public static bool TryParse(Storage storage, byte[] storageBytes, out Ole10Package package)
        {
            // When both arguments are given, the storage wins and storageBytes is ignored.
            if (storage != null)
                return TryParse(storage, out package);

            if (storageBytes != null)
                return TryParse(storageBytes, out package);

            package = null;
            return false;
        }

        public static Boolean TryParse(Storage storage, out Ole10Package package) {
            return TryParse(storage.DirectoryEntries, out package);
        }

        public static Boolean TryParse(byte[] storageBytes, out Ole10Package package)
        {
            package = null;
            try
            {
                // A cheap check of the two-byte 0xD0 0xCF signature avoids building a compound
                // file from bytes that cannot be one.
                if (OleHelper.IsStructuredStorage(storageBytes))
                {
                    RootDirectoryEntry rootStg = OleHelper.GetRootStorage(storageBytes);
                    if (rootStg != null)
                        return TryParse(rootStg.DirectoryEntries, out package);
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        public static Boolean TryParse(DirectoryEntryList entries, out Ole10Package package) {
            package = null;
            try {
                // The type pattern also rejects a null result, so a missing stream returns false.
                if (FindOleStream(entries) is Stream oleStream) {
                    package = ParseOleStream(oleStream);
                    return true;
                }
                return false;
            } catch {
                return false;
            }
        }

        public static Stream FindOleStream(DirectoryEntryList storages) {
            return OleHelper.FindStream(storages, "\u0001OLE10NATIVE");
        }

        public static Ole10Package ParseOleStream(Stream oleStream)
        {
            if (oleStream == null)
                return null;

            using (MemoryStream stream = new MemoryStream(oleStream.Buffer)) {
                using (BinaryReader reader = new BinaryReader(stream)) {
                    Ole10Package package = new Ole10Package();

                    // These six bytes, and the later 2- and 4-byte skips, are discarded without
                    // being checked.
                    reader.ReadBytes(4);
                    reader.ReadBytes(2);

                    package.Label = ReadString(reader);
                    package.FileName = ReadString(reader);
                    reader.ReadBytes(2);
                    // Only the value 1 counts as linked; any other value is treated as embedded.
                    ushort linked = reader.ReadUInt16();
                    package.IsLinked = (linked == 1);
                    reader.ReadBytes(4);
                    package.TempFileName = ReadString(reader);

                    // A linked package stops after the temp file name, so Data stays null.
                    if (package.IsLinked)
                        return package;

                    // A negative length makes ReadBytes throw, which TryParse turns into false; a
                    // length past the end just returns the bytes that remain.
                    Int32 dataLen = reader.ReadInt32();
                    package.Data = reader.ReadBytes(dataLen);
                    return package;
                }
            }
        }

        private static string ReadString(BinaryReader reader)
        {
            var builder = new StringBuilder();
            byte value;
            // Strings are zero-terminated and each byte becomes one char, with no code page. A
            // missing terminator makes ReadByte throw at end of stream.
            while ((value = reader.ReadByte()) != 0)
            {
                builder.Append((char)value);
            }
            return builder.ToString();
        }
    }
}
