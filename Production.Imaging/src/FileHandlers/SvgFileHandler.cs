/*
 * Renders an SVG document as a PNG image at the target path through an image device. The document
 * and the device are disposed when Execute returns.
 */
using Aspose.Svg;
using Aspose.Svg.Rendering.Image;
using Production.Imaging.Models;

namespace Production.Imaging.FileHandlers
{
    internal class SvgFileHandler : FileHandlerBase, IFileHandler {
        public SvgFileHandler(FileHandlerOptions options) : base(options) { }

        public void Execute() {
            using var document = new SVGDocument(Options.SourceFile);
            var renderingOptions = new ImageRenderingOptions(ImageFormat.Png);
            using var device = new ImageDevice(renderingOptions, Options.TargetFile);
            document.RenderTo(device);
        }
    }

}
