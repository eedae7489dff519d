namespace ResizingEngine.Processors;

/// <summary>
/// The processor the factory gives for PDF files.
/// </summary>
internal interface IPdfResizingProcessor : IImageResizingProcessor
{
}
