using System.Collections.Generic;

namespace DiscoveryPortal.Common
{
    /// <summary>
    /// Converts TIFF images; the outcome of the last call is kept in the Last* members.
    /// </summary>
    public interface IImageConvert
    {
        string LastErrorMessage { get; }

        FilePath LastOutputFilePath { get; }

        IReadOnlyCollection<FilePath> LastOutputMultipleFilePaths { get; }

        ConversionStatus ConvertTiff(FilePath tiffFilePath, DirectoryPath outputDirectory, string outputFileNameWithoutExtension
          , int maxBitDepthForNoConversion = 1);
    }
}
