// Stand-in for Chilkat.UnixCompress (Chilkat's .NET Framework library, not served by any
// registry): decompression of Unix "compress" (.Z, LZW) data from file or memory to file or
// memory, done by the served SharpZipLib. As with the other Chilkat stand-ins, UnlockComponent
// refuses every code.
using System.IO;
using ICSharpCode.SharpZipLib.Lzw;

namespace Chilkat
{
    public class UnixCompress : DecompressorBase
    {
        protected override Stream OpenDecompressor(Stream compressed)
        {
            return new LzwInputStream(compressed) { IsStreamOwner = false };
        }
    }
}
