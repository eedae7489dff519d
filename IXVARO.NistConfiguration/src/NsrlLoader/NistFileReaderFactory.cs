/*
 * Picks a reader by exact, case-sensitive file extension: .zip or .iso, and null for anything
 * else, including .ZIP.
 */
using System.IO;
using IXVARO.NistConfiguration;

namespace IXVARO.NistConfiguration.NsrlLoader
{
    public static class NistFileReaderFactory
    {
        public static NistFileReader GetNistReader(string nsrlFile) => Path.GetExtension(nsrlFile) switch {
            ".zip" => new NistZipFileReader(),
            ".iso" => new NistIsoFileReader(),
            _ => null,
        };
    }
}
