using System.IO;
using DiscUtils;
using DiscUtils.Udf;
using IXVARO.NistConfiguration;

namespace IXVARO.NistConfiguration.NsrlLoader
{
    public class NistIsoFileReader : NistFileReader
    {
        internal NistIsoFileReader()
        {
        }

        /// <summary>
        /// Reads the image as UDF and only searches its root directory for the nested zip.
        /// </summary>
        public override string ExtractNistFile(string nsrlFile)
        {
            // Open the ISO file for reading
            using Stream isoStream = new FileStream(nsrlFile, FileMode.Open, FileAccess.Read);
            // Create a UDF file system reader to read the ISO contents
            using var isoReader = new UdfReader(isoStream);
            // Find the first nested zip file within the ISO
            DiscFileInfo nestedZipFile = FindEntry(isoReader);
            if (nestedZipFile is null) {
                throw new InvalidNsrlFileException(
                    "Could not locate the NSRL file within the provided archive. Did you perhaps select the wrong file?");
            }

            // Open the stream for reading
            using Stream nestedZipFileStream = nestedZipFile.OpenRead();
            // The nested stream stays open until extraction to the temp file has finished.
            return NistZipFileReader.ExtractNistFile(nestedZipFileStream);
        }

        public override bool Validate(string nsrlFile)
        {
            if (!File.Exists(nsrlFile))
                throw new FileNotFoundException($"File not found at ({nsrlFile})");

            // Open the ISO file for reading
            using Stream isoStream = new FileStream(nsrlFile, FileMode.Open, FileAccess.Read);
            // Create a UDF file system reader to read the ISO contents
            using var isoReader = new UdfReader(isoStream);

            // Find the first nested zip file within the ISO
            DiscFileInfo nestedZipFile = FindEntry(isoReader);
            if (nestedZipFile is null)
            {
                throw new InvalidNsrlFileException(
                    "Could not locate the NSRL file within the provided archive. Did you perhaps select the wrong file?");
            }

            return true;
        }

        /// <summary>
        /// Returns the first root-level zip that contains the NSRL entry. A root zip that lacks the
        /// entry makes NistZipFileReader.Validate throw, so the search stops there instead of
        /// moving on.
        /// </summary>
        static DiscFileInfo FindEntry(UdfReader isoReader)
        {
            var dfs  = isoReader.Root;
            var dirs = isoReader.Root.GetDirectories();
            foreach (DiscFileInfo dfi in isoReader.Root.GetFiles())
            {
                if (Path.GetExtension(dfi.Name) != ".zip") continue;
                using Stream nestedZipFileStream = dfi.OpenRead();
                if (NistZipFileReader.Validate(nestedZipFileStream)) return dfi;
            }

            return null;
        }
    }
}
