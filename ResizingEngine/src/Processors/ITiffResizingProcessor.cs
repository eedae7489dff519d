namespace ResizingEngine.Processors;

/// <summary>
/// The processor the factory gives for TIFF files.
/// </summary>
internal interface ITiffResizingProcessor : IImageResizingProcessor
{
}
