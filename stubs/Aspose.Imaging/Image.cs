// Stand-in for Aspose.Imaging.Image: loads an image (TIFF pages become a TiffImage) and saves it as
// JPEG or TIFF. The pixels are decoded and JPEG-encoded by System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Aspose.Imaging.FileFormats.Tiff;
using Aspose.Imaging.FileFormats.Tiff.Enums;
using Aspose.Imaging.ImageOptions;

namespace Aspose.Imaging
{
    public partial class Image : IDisposable
    {
        internal Bitmap bitmap;

        internal Image(Bitmap bitmap, int bitsPerPixel)
        {
            this.bitmap = bitmap;
            BitsPerPixel = bitsPerPixel;
        }

        public int BitsPerPixel { get; }

        public int Width => bitmap.Width;

        public int Height => bitmap.Height;

        public static Image Load(string filePath)
        {
            return Load(new MemoryStream(File.ReadAllBytes(filePath)));
        }

        public static Image Load(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            var data = bytes.ToArray();

            using (var decoded = System.Drawing.Image.FromStream(new MemoryStream(data)))
            {
                if (decoded.RawFormat.Guid == ImageFormat.Tiff.Guid)
                {
                    var pageBits = TiffTags.ReadBitsPerPixel(data);
                    var pages = new Image[decoded.GetFrameCount(FrameDimension.Page)];
                    for (int i = 0; i < pages.Length; i++)
                    {
                        decoded.SelectActiveFrame(FrameDimension.Page, i);
                        pages[i] = new TiffFrame(new Bitmap(decoded), i < pageBits.Length ? pageBits[i] : System.Drawing.Image.GetPixelFormatSize(decoded.PixelFormat));
                        if (decoded.HorizontalResolution > 0 && decoded.VerticalResolution > 0)
                            pages[i].bitmap.SetResolution(decoded.HorizontalResolution, decoded.VerticalResolution);
                    }
                    return new TiffImage(pages);
                }
                return new Image(new Bitmap(decoded), System.Drawing.Image.GetPixelFormatSize(decoded.PixelFormat));
            }
        }

        /// <summary>
        /// Options that save the image in the form it was loaded in.
        /// </summary>
        public virtual ImageOptionsBase GetOriginalOptions()
        {
            // Always TIFF here, whatever was loaded; the library returns options for the image's
            // own format, such as JpegOptions for a JPEG.
            return new TiffOptions(TiffExpectedFormat.Default);
        }

        public void Save(string filePath, ImageOptionsBase options)
        {
            using (var file = File.Create(filePath))
            {
                Save(file, options);
            }
        }

        public virtual void Save(Stream stream, ImageOptionsBase options)
        {
            switch (options)
            {
                case JpegOptions _:
                    using (var rgb = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb))
                    {
                        using (var graphics = System.Drawing.Graphics.FromImage(rgb))
                        {
                            graphics.Clear(System.Drawing.Color.White);
                            graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                        }
                        rgb.Save(stream, ImageFormat.Jpeg);
                    }
                    break;
                case TiffOptions tiff when tiff.ExpectedFormat == TiffExpectedFormat.TiffNoCompressionBw
                                           || (tiff.ExpectedFormat == TiffExpectedFormat.Default && BitsPerPixel == 1):
                    TiffTags.WriteBilevel(bitmap, stream);
                    break;
                case TiffOptions _:
                    bitmap.Save(stream, ImageFormat.Tiff);
                    break;
                default:
                    throw new NotSupportedException($"Saving with {options?.GetType().Name ?? "no options"} is not supported.");
            }
        }

        public virtual void Dispose()
        {
            bitmap.Dispose();
        }
    }
}
