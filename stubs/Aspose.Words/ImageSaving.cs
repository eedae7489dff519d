// Part of the stand-in for Aspose.Words (paid, not served): the image-saving callback of HTML
// saving (HtmlSaveOptions.ImageSavingCallback), as its callers implement it.
using System.IO;

namespace Aspose.Words.Saving
{
    public interface IImageSavingCallback
    {
        void ImageSaving(ImageSavingArgs args);
    }

    public class ImageSavingArgs
    {
        public string ImageFileName { get; set; }

        public Stream ImageStream { get; set; }
    }
}
