/*
 * States carried by OCR progress reports; End makes OcrImagesProgress reset its counters.
 */
namespace Production.Imaging.Common.Enums
{
    public enum OcrEventStates
    {
        Init,
        Process,
        End
    }
}
