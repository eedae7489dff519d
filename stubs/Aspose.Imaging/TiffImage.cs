// Stand-in for Aspose.Imaging.FileFormats.Tiff.TiffImage: a TIFF of one or more pages. The image
// itself is its first page, as the real one is its active frame.
using System.IO;

namespace Aspose.Imaging.FileFormats.Tiff
{
    public partial class TiffImage : Image, IMultipageImage
    {
        private readonly Image[] pages;

        internal TiffImage(Image[] pages)
            : base(FirstPageBitmap(pages), pages.Length == 0 ? 0 : pages[0].BitsPerPixel)
        {
            this.pages = pages;
        }

        public Image[] Pages => pages;

        public override void Save(Stream stream, ImageOptionsBase options)
        {
            pages[0].Save(stream, options);
        }

        public override void Dispose()
        {
            foreach (var page in pages)
            {
                page.Dispose();
            }
        }

        private static System.Drawing.Bitmap FirstPageBitmap(Image[] pages)
        {
            // The base only needs a bitmap for its size; saving goes to the pages.
            return new System.Drawing.Bitmap(1, 1);
        }
    }
}
