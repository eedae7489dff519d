/*
 * Rasterizes a CAD drawing, with the content of all its layouts, to an LZW-compressed RGB TIFF at
 * the target path.
 */
using Aspose.CAD;
using Aspose.CAD.FileFormats.Tiff.Enums;
using Aspose.CAD.ImageOptions;
using Production.Imaging.Models;

namespace Production.Imaging.FileHandlers
{
    internal class CadFileHandler : FileHandlerBase, IFileHandler
    {
        public CadFileHandler(FileHandlerOptions p)
            : base(p)
        {            
        }

        public void Execute()
        {
            using (var cad = Image.Load(Options.SourceFile))
            {
                var vectorOptions = new CadRasterizationOptions() { ExportAllLayoutContent = true };
                // The page is set to 800 by 600 only when both sides are small. A 640 by 480
                // drawing gets that page, but a 1000 by 500 drawing keeps its own size.
                if (cad.Size.Width < 800 && cad.Size.Height < 600)
                {
                    vectorOptions.PageSize = new SizeF(800, 600);
                }

                var imageOptions = new TiffOptions(TiffExpectedFormat.TiffLzwRgb)
                {
                    VectorRasterizationOptions = vectorOptions, 
                    Compression = TiffCompressions.Lzw                   
                };

                cad.Save(Options.TargetFile, imageOptions);
            }
        }
    }
}
