/*
 * Exposes one PDF and one TIFF resizing processor to callers.
 */
namespace ResizingEngine.Processors;

internal interface IResizingProcessorFactory
{
    IPdfResizingProcessor PdfResizingProcessor { get; }
    ITiffResizingProcessor TiffResizingProcessor { get; }
}
