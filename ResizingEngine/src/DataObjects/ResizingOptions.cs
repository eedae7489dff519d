/*
 * Decodes an integer resizing type into flags for which page sizes to process, the target page
 * size and the TIFF resolution, and classifies the file by its extension. The constructor casts
 * the integer to ResizingTypes and fixes the two size flags once; every other property is
 * recomputed on each read from those flags and FilePath.
 */
using System.IO;
using System.Linq;

namespace ResizingEngine.DataObjects;

public record ResizingOptions
{
    private const string PdfExtension = ".pdf";
    private static readonly string[] TiffExtensions = { ".tif", ".tiff" };

    private readonly bool IsElevenBySeventeen;

    public ResizingOptions(int typesValue)
    {
        // No range check is made; a value outside the enum leaves every flag false, so nothing is
        // processed and the targets are 0.
        types = (ResizingTypes)typesValue;

        IsEightFiveByEleven = types switch
        {
            ResizingTypes.EightFiveByEleven or ResizingTypes.EightFiveByElevenAndKeepImageSize or ResizingTypes.EightFiveByElevenAndFitToPage => true,
            _ => false,
        };

        IsElevenBySeventeen = types switch
        {
            ResizingTypes.ElevenBySeventeen or ResizingTypes.ElevenBySeventeenAndKeepImageSize or ResizingTypes.ElevenBySeventeenAndFitToPage => true,
            _ => false,
        };
    }

    private ResizingTypes types;
    public string FilePath { get; set; }
    public FileType FileType => GetFileType();
    public bool IsEightFiveByEleven { get; }
    public bool IsFitToPage => types == ResizingTypes.FitToPage || types is ResizingTypes.EightFiveByElevenAndFitToPage or ResizingTypes.ElevenBySeventeenAndFitToPage;
    public bool IsKeepImageSize => types == ResizingTypes.KeepImageSize || types is ResizingTypes.EightFiveByElevenAndKeepImageSize or ResizingTypes.ElevenBySeventeenAndKeepImageSize;
    public bool IsProcessingBoth => IsProcessingOversized && IsProcessingUndersized;
    public bool IsProcessingOversized => IsEightFiveByEleven || IsElevenBySeventeen;
    public bool IsProcessingUndersized => IsFitToPage || IsKeepImageSize;
    /// <summary>
    /// Undersize-only types (plain FitToPage or KeepImageSize) get 0 here and from NewOversizeWidth
    /// and TiffResolution.
    /// </summary>
    public double NewOversizeHeight => IsEightFiveByEleven ? 11.0 : IsElevenBySeventeen ? 17.0 : 0;
    public double NewOversizeWidth => IsEightFiveByEleven ? 8.5 : IsElevenBySeventeen ? 11.0 : 0;
    public int TiffResolution => IsEightFiveByEleven ? 800 : IsElevenBySeventeen ? 500 : 0;

    private FileType GetFileType()
    {
        if (string.IsNullOrEmpty(FilePath))
        {
            return FileType.Other;
        }

        // Lowercased so that .PDF, .Tif and .TIFF all match; a path like report.pdf gives Pdf and
        // scan.tiff gives Tiff.
        string extension = Path.GetExtension(FilePath).ToLowerInvariant();

        if (string.IsNullOrEmpty(extension))
        {
            return FileType.Other;
        }

        if (extension == PdfExtension)
        {
            return FileType.Pdf;
        }

        if (!TiffExtensions.Contains(extension))
        {
            return FileType.Other;
        }

        return FileType.Tiff;
    }
}
