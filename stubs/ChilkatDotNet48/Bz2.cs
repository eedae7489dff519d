// Stand-in for Chilkat.Bz2 (Chilkat's .NET Framework library, not served by any registry): bzip2
// decompression from file or memory to file or memory, done by the served SharpZipLib. As with the
// other Chilkat stand-ins, UnlockComponent refuses every code.
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;

namespace Chilkat
{
    public class Bz2 : DecompressorBase
    {
        protected override Stream OpenDecompressor(Stream compressed)
        {
            return new BZip2InputStream(compressed) { IsStreamOwner = false };
        }
    }
}
