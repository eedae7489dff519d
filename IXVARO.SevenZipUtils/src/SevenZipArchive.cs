using System;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace IXVARO.SevenZipUtils.SevenZipLib
{
    /// <summary>
    /// Reads an archive (7z, zip, rar, tar, ...) from a stream: Open lists its entries, and
    /// ExtractToStream / ExtractBatch copy entries out by index. The stream stays the caller's:
    /// Dispose releases the archive but leaves the stream open. The archive work is done by
    /// SharpCompress.
    /// </summary>
    public class SevenZipArchive : IDisposable
    {
        private Stream _stream;
        private IArchive _archive;
        private IArchiveEntry[] _items = new IArchiveEntry[0];
        private string _password;

        /// <summary>
        /// Fires for each index of ExtractBatch before it is extracted; the handler sets
        /// OutputStream.
        /// </summary>
        public event EventHandler<ExtractArgs> ExtractBatchStart;

        /// <summary>
        /// Fires for each index of ExtractBatch after it is extracted, with Result set.
        /// </summary>
        public event EventHandler<ExtractArgs> ExtractBatchComplete;

        /// <summary>
        /// The entries of the open archive, in archive order; Entries[i].Index == i.
        /// </summary>
        public SevenZipEntry[] Entries { get; private set; } = new SevenZipEntry[0];

        /// <summary>
        /// Opens the archive held in stream, from its start. An empty password means none. Throws
        /// SevenZipLibException when the stream is no readable archive (DataError), or its listing
        /// is encrypted and the password is missing or wrong (IncorrectPassword). The same
        /// instance may be opened again, e.g. with another password.
        /// </summary>
        public void Open(Stream stream, string password)
        {
            Close();
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            _stream = stream;
            _password = string.IsNullOrEmpty(password) ? null : password;
            try
            {
                _archive = OpenArchive(_password);
                _items = _archive.Entries.ToArray();
                Entries = _items.Select(ToEntry).ToArray();
            }
            catch (Exception x)
            {
                Close();
                var result = ToResult(x, HasEncryptedHeaders(stream));
                throw new SevenZipLibException($"Unable to open archive ({result}): {x.Message}", result, x);
            }
        }

        /// <summary>
        /// Extracts entry index into outputStream, writing from its current position. A null or
        /// empty password uses the one given to Open. Returns OK, or why the entry could not be
        /// extracted (bytes written before a failure stay in outputStream).
        /// </summary>
        public OperationResult ExtractToStream(uint index, Stream outputStream, string password = null)
        {
            if (_archive == null)
            {
                throw new InvalidOperationException("The archive is not open.");
            }
            if (index >= _items.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, $"The archive has {_items.Length} entries.");
            }
            if (outputStream == null)
            {
                throw new ArgumentNullException(nameof(outputStream));
            }

            var entry = Entries[index];
            if (entry.IsDirectory)
            {
                return OperationResult.OK;
            }

            try
            {
                if (!string.IsNullOrEmpty(password) && password != _password)
                {
                    // The password belongs to the reader, so the archive is read anew with it.
                    ReopenWith(password);
                }

                var crc = new Crc32();
                using (var input = _items[index].OpenEntryStream())
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        crc.Update(buffer, read);
                        outputStream.Write(buffer, 0, read);
                    }
                }

                if (entry.Crc != 0 && crc.Value != entry.Crc)
                {
                    return entry.Encrypted ? OperationResult.IncorrectPassword : OperationResult.CrcError;
                }
                return OperationResult.OK;
            }
            catch (Exception x)
            {
                return ToResult(x, entry.Encrypted);
            }
        }

        /// <summary>
        /// Extracts the given entries in order: for each, ExtractBatchStart asks for the output
        /// stream, the entry is extracted into it (skipped when none is given), and
        /// ExtractBatchComplete reports the result.
        /// </summary>
        public void ExtractBatch(uint[] indices)
        {
            foreach (var index in indices)
            {
                var args = new ExtractArgs();
                ExtractBatchStart?.Invoke(this, args);
                if (args.OutputStream != null)
                {
                    args.Result = ExtractToStream(index, args.OutputStream);
                }
                ExtractBatchComplete?.Invoke(this, args);
            }
        }

        public void Dispose()
        {
            Close();
        }

        private void Close()
        {
            _archive?.Dispose();
            _archive = null;
            _items = new IArchiveEntry[0];
            Entries = new SevenZipEntry[0];
            _stream = null;
            _password = null;
        }

        private IArchive OpenArchive(string password)
        {
            _stream.Position = 0;
            return ArchiveFactory.Open(_stream, new ReaderOptions { Password = password, LeaveStreamOpen = true });
        }

        private void ReopenWith(string password)
        {
            var archive = OpenArchive(password);
            var items = archive.Entries.ToArray();
            if (items.Length != _items.Length)
            {
                archive.Dispose();
                throw new CryptographicException("The archive lists other entries with this password.");
            }
            _archive.Dispose();
            _archive = archive;
            _items = items;
            _password = password;
        }

        private static SevenZipEntry ToEntry(IArchiveEntry e, int index)
        {
            return new SevenZipEntry
            {
                Index = index,
                FileName = (e.Key ?? string.Empty).Replace('/', '\\').TrimEnd('\\'),
                Size = (ulong)Math.Max(0L, e.Size),
                PackedSize = (ulong)Math.Max(0L, e.CompressedSize),
                LastWriteTime = e.LastModifiedTime ?? DateTime.MinValue,
                CreationTime = e.CreatedTime ?? DateTime.MinValue,
                LastAccessTime = e.LastAccessedTime ?? DateTime.MinValue,
                Crc = unchecked((uint)e.Crc),
                IsDirectory = e.IsDirectory,
                IsSolid = e.IsSolid,
                Encrypted = e.IsEncrypted,
                Comment = (e as SharpCompress.Archives.Zip.ZipArchiveEntry)?.Comment ?? string.Empty
            };
        }

        /// <summary>
        /// A failure on encrypted data is taken as a wrong or missing password, as 7-Zip reports it.
        /// </summary>
        private static OperationResult ToResult(Exception x, bool encrypted)
        {
            if (x is CryptographicException || encrypted)
            {
                return OperationResult.IncorrectPassword;
            }
            if (x is NotSupportedException || x is NotImplementedException
                || (x is ArchiveException && x.Message.IndexOf("not supported", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return OperationResult.UnsupportedMethod;
            }
            return OperationResult.DataError;
        }

        /// <summary>
        /// True for a 7z archive whose listing is itself encrypted: its end header is an encoded
        /// header (0x17) whose coder is 7-Zip's AES (id 06 F1 07 01).
        /// </summary>
        private static bool HasEncryptedHeaders(Stream stream)
        {
            try
            {
                var start = new byte[32];
                stream.Position = 0;
                if (ReadFully(stream, start) < 32 || start[0] != '7' || start[1] != 'z' || start[2] != 0xBC || start[3] != 0xAF)
                {
                    return false;
                }
                long offset = BitConverter.ToInt64(start, 12);
                long size = BitConverter.ToInt64(start, 20);
                if (offset < 0 || size <= 0 || size > 1 << 20 || 32 + offset + size > stream.Length)
                {
                    return false;
                }
                var header = new byte[size];
                stream.Position = 32 + offset;
                ReadFully(stream, header);
                if (header[0] != 0x17)
                {
                    return false;
                }
                for (int i = 0; i + 3 < header.Length; i++)
                {
                    if (header[i] == 0x06 && header[i + 1] == 0xF1 && header[i + 2] == 0x07 && header[i + 3] == 0x01)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static int ReadFully(Stream stream, byte[] buffer)
        {
            int total = 0, read;
            while (total < buffer.Length && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
            {
                total += read;
            }
            return total;
        }

        /// <summary>
        /// CRC-32 (IEEE) of the extracted bytes, checked against the entry's CRC.
        /// </summary>
        private sealed class Crc32
        {
            private static readonly uint[] Table = BuildTable();
            private uint _crc = 0xFFFFFFFF;

            public uint Value => ~_crc;

            public void Update(byte[] data, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    _crc = Table[(_crc ^ data[i]) & 0xFF] ^ (_crc >> 8);
                }
            }

            private static uint[] BuildTable()
            {
                var table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    }
                    table[i] = c;
                }
                return table;
            }
        }
    }
}
