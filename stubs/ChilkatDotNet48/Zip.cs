// Stand-in for Chilkat.Zip and Chilkat.ZipEntry (Chilkat's .NET Framework library, not served by
// any registry): opening a zip from a file or memory, its entries by index or name pattern, reading
// an entry (with DecryptPassword for ZIP 2.0 or WinZip AES entries), extracting it into a folder,
// replacing an entry's data and writing the archive back. The zip work is done by the served
// SharpZipLib. After opening, PasswordProtect tells of ZIP 2.0 encryption and Encryption (4 =
// WinZip AES) and EncryptKeyLength of AES, as Chilkat reports them. As with the other Chilkat
// stand-ins, UnlockComponent refuses every code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using SzlZipEntry = ICSharpCode.SharpZipLib.Zip.ZipEntry;

namespace Chilkat
{
    public class Zip : IDisposable
    {
        private ZipFile zipFile;
        private string openedPath;
        private readonly List<ZipEntry> entries = new List<ZipEntry>();

        public string LastErrorText { get; internal set; } = string.Empty;

        public string LastErrorXml => ErrorLog.ToXml(LastErrorText);

        /// <summary>The password used to read encrypted entries.</summary>
        public string DecryptPassword { get; set; } = string.Empty;

        /// <summary>0 = none, 4 = WinZip-compatible AES (the only strong encryption read here).</summary>
        public int Encryption { get; set; }

        public int EncryptKeyLength { get; set; }

        /// <summary>True when the opened archive holds ZIP 2.0 (traditional) encrypted entries.</summary>
        public bool PasswordProtect { get; set; }

        public int NumEntries => entries.Count;

        /// <summary>The number of entries that are files (not directories).</summary>
        public int FileCount => entries.Count(e => !e.IsDirectory);

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: this stand-in holds no licence; the unlock code was refused.";
            return false;
        }

        public bool OpenZip(string zipPath)
        {
            return Open("OpenZip", () => new ZipFile(File.OpenRead(zipPath)), zipPath);
        }

        public bool OpenFromMemory(byte[] inData)
        {
            return Open("OpenFromMemory", () => new ZipFile(new MemoryStream(inData, false)), null);
        }

        public ZipEntry GetEntryByIndex(int index)
        {
            return index >= 0 && index < entries.Count ? entries[index] : null;
        }

        /// <summary>The first entry whose name matches the pattern ('*' matches any run of
        /// characters; '/' and '\' count as the same; case is ignored), or null.</summary>
        public ZipEntry FirstMatchingEntry(string pattern)
        {
            var regex = new Regex("^" + Regex.Escape(Normalize(pattern)).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
            return entries.FirstOrDefault(e => regex.IsMatch(Normalize(e.FileName)));
        }

        /// <summary>Writes the archive (with any replaced entry data, names and dates) back to the
        /// file it was opened from, and closes it.</summary>
        public bool WriteZipAndClose()
        {
            LastErrorText = string.Empty;
            if (zipFile == null || openedPath == null)
            {
                LastErrorText = "WriteZipAndClose: no zip was opened from a file.";
                return false;
            }
            try
            {
                byte[] written;
                using (var output = new MemoryStream())
                {
                    using (var zipOut = new ZipOutputStream(output) { IsStreamOwner = false })
                    {
                        foreach (var entry in entries)
                        {
                            var newEntry = new SzlZipEntry(entry.FileName) { DateTime = entry.FileDateTime, Comment = entry.Comment };
                            zipOut.PutNextEntry(newEntry);
                            if (!entry.IsDirectory)
                            {
                                byte[] data = entry.ReadData();
                                zipOut.Write(data, 0, data.Length);
                            }
                            zipOut.CloseEntry();
                        }
                    }
                    written = output.ToArray();
                }
                string path = openedPath;
                CloseZip();
                File.WriteAllBytes(path, written);
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = "WriteZipAndClose: " + ex.Message;
                return false;
            }
        }

        public void CloseZip()
        {
            zipFile?.Close();
            zipFile = null;
            openedPath = null;
            entries.Clear();
            Encryption = 0;
            EncryptKeyLength = 0;
            PasswordProtect = false;
        }

        public void Dispose()
        {
            CloseZip();
        }

        internal ZipFile File_ => zipFile;

        private bool Open(string method, Func<ZipFile> open, string path)
        {
            CloseZip();
            LastErrorText = string.Empty;
            try
            {
                zipFile = open();
                zipFile.IsStreamOwner = true;
                openedPath = path;
                foreach (SzlZipEntry e in zipFile)
                {
                    entries.Add(new ZipEntry(this, e));
                    if (e.IsCrypted)
                    {
                        if (e.AESKeySize > 0)
                        {
                            Encryption = 4;
                            EncryptKeyLength = e.AESKeySize;
                        }
                        else
                        {
                            PasswordProtect = true;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                zipFile?.Close();
                zipFile = null;
                entries.Clear();
                LastErrorText = method + ": " + ex.Message;
                return false;
            }
        }

        private static string Normalize(string name) => (name ?? string.Empty).Replace('\\', '/');
    }

    public class ZipEntry
    {
        private readonly Zip owner;
        private readonly SzlZipEntry source;
        private byte[] replacedData;

        internal ZipEntry(Zip owner, SzlZipEntry source)
        {
            this.owner = owner;
            this.source = source;
            FileName = source.Name;
            Comment = source.Comment ?? string.Empty;
            FileDateTime = source.DateTime;
        }

        public string LastErrorText { get; private set; } = string.Empty;

        public string LastErrorXml => ErrorLog.ToXml(LastErrorText);

        /// <summary>The entry's path in the archive; setting it renames the entry (also for
        /// ExtractInto, which writes under this name).</summary>
        public string FileName { get; set; }

        public string Comment { get; set; }

        public DateTime FileDateTime { get; set; }

        public bool IsDirectory => source.IsDirectory;

        public long CompressedLength64 => source.CompressedSize;

        public int CompressedLength => (int)source.CompressedSize;

        public long UncompressedLength64 => replacedData?.LongLength ?? source.Size;

        public int UncompressedLength => (int)UncompressedLength64;

        /// <summary>The entry's data, decompressed (and decrypted with the Zip's DecryptPassword);
        /// an empty array when it can't be read, with the reason in LastErrorXml.</summary>
        public byte[] Inflate()
        {
            LastErrorText = string.Empty;
            try
            {
                return ReadData();
            }
            catch (Exception ex)
            {
                LastErrorText = "Inflate: " + Describe(ex);
                return new byte[0];
            }
        }

        /// <summary>Writes the entry into the folder under the last part of its FileName (the
        /// entry's folders in the archive are not made).</summary>
        public bool ExtractInto(string dirPath)
        {
            LastErrorText = string.Empty;
            string name = Path.GetFileName((FileName ?? string.Empty).Replace('/', '\\').TrimEnd('\\').Replace('\\', Path.DirectorySeparatorChar));
            string target = Path.Combine(dirPath, name);
            try
            {
                Directory.CreateDirectory(dirPath);
                File.WriteAllBytes(target, ReadData());
                File.SetLastWriteTime(target, FileDateTime);
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = "ExtractInto: " + Describe(ex);
                try { File.Delete(target); } catch (IOException) { }
                return false;
            }
        }

        /// <summary>Sets new data for the entry, written by Zip.WriteZipAndClose.</summary>
        public bool ReplaceData(byte[] inData)
        {
            replacedData = inData ?? new byte[0];
            return true;
        }

        internal byte[] ReadData()
        {
            if (replacedData != null) return replacedData;
            if (source.IsDirectory) return new byte[0];
            ZipFile file = owner.File_ ?? throw new InvalidOperationException("The zip is closed.");
            if (source.IsCrypted)
            {
                if (string.IsNullOrEmpty(owner.DecryptPassword))
                    throw new UnauthorizedAccessException("The entry is encrypted and no password is set (DecryptPassword).");
                file.Password = owner.DecryptPassword;
            }
            using (var input = file.GetInputStream(source))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        private string Describe(Exception ex)
        {
            // A wrong password shows in SharpZipLib as a bad header or CRC: say so, as Chilkat
            // does, so callers can tell an encrypted entry apart from a damaged one.
            if (source.IsCrypted && !(ex is UnauthorizedAccessException))
                return "Failed to decrypt the encrypted entry; the password may be wrong. " + ex.Message;
            return ex.Message;
        }
    }

    internal static class ErrorLog
    {
        public static string ToXml(string errorText)
        {
            var log = new XElement("ChilkatLog");
            if (!string.IsNullOrEmpty(errorText))
            {
                log.Add(new XElement("error", errorText));
            }
            return log.ToString(SaveOptions.DisableFormatting);
        }
    }
}
