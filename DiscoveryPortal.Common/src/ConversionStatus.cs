namespace DiscoveryPortal.Common
{
    /// <summary>
    /// Result of <see cref="IImageConvert.ConvertTiff"/>.
    /// </summary>
    public enum ConversionStatus
    {
        /// <summary>The input is not a TIFF image.</summary>
        IncorrectInputType,

        /// <summary>The input needs no conversion (a single low bit-depth page, or no pages).</summary>
        NotConverted,

        /// <summary>One output file was written (<see cref="IImageConvert.LastOutputFilePath"/>).</summary>
        SinglePageSuccess,

        /// <summary>One output file per page was written (<see cref="IImageConvert.LastOutputMultipleFilePaths"/>).</summary>
        MultiPageSuccess,

        /// <summary>The conversion failed (<see cref="IImageConvert.LastErrorMessage"/>).</summary>
        ConversionFailure
    }
}
