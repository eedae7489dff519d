// Shared by the stand-ins for Chilkat.Gzip, Chilkat.Bz2 and Chilkat.UnixCompress (Chilkat's .NET
// Framework library, not served by any registry): the file/memory plumbing those classes have in
// common and Chilkat's error log (LastErrorText, LastErrorXml). The decompression itself is done by
// the served SharpZipLib streams each class hands in.
using System;
using System.IO;
using System.Xml.Linq;

namespace Chilkat
{
    public abstract class DecompressorBase : IDisposable
    {
        public string LastErrorText { get; protected set; } = string.Empty;

        public string LastErrorXml
        {
            get
            {
                var log = new XElement("ChilkatLog");
                if (!string.IsNullOrEmpty(LastErrorText))
                {
                    log.Add(new XElement("error", LastErrorText));
                }
                return log.ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>The stand-in holds no licence: every unlock code is refused, as Chilkat does
        /// for a code it does not know.</summary>
        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: this stand-in holds no licence; the unlock code was refused.";
            return false;
        }

        /// <summary>Wraps compressed input in the decompressing stream of this format.</summary>
        protected abstract Stream OpenDecompressor(Stream compressed);

        protected virtual void BeforeUncompress(Stream compressed)
        {
        }

        public bool UncompressFile(string inPath, string outPath)
        {
            return Run("UncompressFile", () =>
            {
                using (var input = File.OpenRead(inPath))
                using (var output = File.Create(outPath))
                {
                    Uncompress(input, output);
                }
                return true;
            }, false, outPath);
        }

        public byte[] UncompressFileToMem(string inPath)
        {
            return Run("UncompressFileToMem", () =>
            {
                using (var input = File.OpenRead(inPath))
                {
                    return UncompressToBytes(input);
                }
            }, null, null);
        }

        public byte[] UncompressMemory(byte[] inData)
        {
            return Run("UncompressMemory", () =>
            {
                using (var input = new MemoryStream(inData, false))
                {
                    return UncompressToBytes(input);
                }
            }, null, null);
        }

        public bool UncompressMemToFile(byte[] inData, string outPath)
        {
            return Run("UncompressMemToFile", () =>
            {
                using (var input = new MemoryStream(inData, false))
                using (var output = File.Create(outPath))
                {
                    Uncompress(input, output);
                }
                return true;
            }, false, outPath);
        }

        public void Dispose()
        {
        }

        private byte[] UncompressToBytes(Stream input)
        {
            using (var output = new MemoryStream())
            {
                Uncompress(input, output);
                return output.ToArray();
            }
        }

        private void Uncompress(Stream input, Stream output)
        {
            BeforeUncompress(input);
            using (var decompressor = OpenDecompressor(input))
            {
                decompressor.CopyTo(output);
            }
        }

        private T Run<T>(string method, Func<T> action, T failed, string partialOutput)
        {
            LastErrorText = string.Empty;
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                LastErrorText = method + ": " + ex.Message;
                // A half-written output file is not left behind as if it were a result.
                if (partialOutput != null)
                {
                    try { File.Delete(partialOutput); } catch (IOException) { }
                }
                return failed;
            }
        }
    }
}
