/*
 * Creates the PDF and TIFF processors on first request and returns the same instance every time
 * after that; the TIFF processor gets the resolution passed to the constructor.
 */
namespace ResizingEngine.Processors;

internal class ResizingProcessorFactory : IResizingProcessorFactory
{
   private readonly int NewResolution;
   private IPdfResizingProcessor? pdfProcessor;
   private ITiffResizingProcessor? tiffProcessor;

   public ResizingProcessorFactory(int newResolution)
   {
      NewResolution = newResolution;
   }

   public IPdfResizingProcessor PdfResizingProcessor => pdfProcessor ??= new PdfResizingProcessor();

   public ITiffResizingProcessor TiffResizingProcessor => tiffProcessor ??= new TiffResizingProcessor(NewResolution);
}
