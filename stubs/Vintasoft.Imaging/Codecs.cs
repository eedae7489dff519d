// Stand-in for VintaSoft Imaging codecs: decoders (raster formats through System.Drawing; the PDF
// decoder lives in the Vintasoft.Imaging.Pdf stand-in and is found by name), and the TIFF and JPEG
// encoders. TIFF pages are written PackBits-compressed by the linked TIFF writer: bilevel pages
// (black-white images, or any page when CCITT compression is asked) as 1 bit, others as RGB.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Vintasoft.Imaging.Codecs.ImageFiles.Tiff;
using Vintasoft.Imaging.ImageProcessing;

namespace Vintasoft.Imaging.Codecs.Decoders
{
    public abstract class DecoderBase : IDisposable
    {
        public abstract string Name { get; }
        public abstract int PageCount { get; }
        internal virtual bool IsVector => false;
        internal abstract Bitmap RenderPage(int pageIndex, RenderingSettings settings);
        internal virtual Imaging.PixelFormat GetPixelFormat(int pageIndex) => Imaging.PixelFormat.Bgr24;
        public virtual void Dispose() { }

        internal static DecoderBase Create(Stream stream)
        {
            var head = new byte[8];
            long start = stream.CanSeek ? stream.Position : 0;
            int read = stream.Read(head, 0, head.Length);
            if (stream.CanSeek) stream.Position = start;
            if (read >= 4 && head[0] == '%' && head[1] == 'P' && head[2] == 'D' && head[3] == 'F')
            {
                var type = Type.GetType("Vintasoft.Imaging.Codecs.Decoders.PdfDecoder, Vintasoft.Imaging.Pdf");
                if (type == null) throw new ImagingException("PDF decoder is not available (Vintasoft.Imaging.Pdf is not loaded).");
                return (DecoderBase)Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new object[] { stream }, null);
            }
            if (read >= 2 && ((head[0] == 'I' && head[1] == 'I') || (head[0] == 'M' && head[1] == 'M'))) return new TiffDecoder(stream);
            if (read >= 2 && head[0] == 0xFF && head[1] == 0xD8) return new JpegDecoder(stream);
            if (read >= 4 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G') return new PngDecoder(stream);
            if (read >= 2 && head[0] == 'B' && head[1] == 'M') return new BmpDecoder(stream);
            if (read >= 3 && head[0] == 'G' && head[1] == 'I' && head[2] == 'F') return new GifDecoder(stream);
            throw new ImagingException("Unsupported image format.");
        }
    }

    /// <summary>Raster formats decoded by System.Drawing; the bytes are copied, so the source stream may close.</summary>
    public abstract class RasterDecoderBase : DecoderBase
    {
        private readonly MemoryStream _data = new MemoryStream();
        private readonly Image _image;
        private readonly int _pages;

        protected RasterDecoderBase(Stream stream)
        {
            stream.CopyTo(_data);
            _data.Position = 0;
            _image = Image.FromStream(_data);
            _pages = _image.FrameDimensionsList.Contains(FrameDimension.Page.Guid) ? Math.Max(1, _image.GetFrameCount(FrameDimension.Page)) : 1;
        }

        public override int PageCount => _pages;

        internal override Bitmap RenderPage(int pageIndex, RenderingSettings settings)
        {
            lock (_image)
            {
                if (_pages > 1) _image.SelectActiveFrame(FrameDimension.Page, pageIndex);
                var bitmap = new Bitmap(_image);
                bitmap.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
                return bitmap;
            }
        }

        /// <summary>
        /// pageIndex is ignored: every page reports the format of the frame last selected, while
        /// the library reports each page's own format.
        /// </summary>
        internal override Imaging.PixelFormat GetPixelFormat(int pageIndex)
        {
            switch (_image.PixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format1bppIndexed: return Imaging.PixelFormat.BlackWhite;
                case System.Drawing.Imaging.PixelFormat.Format4bppIndexed: return Imaging.PixelFormat.Indexed4;
                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed: return Imaging.PixelFormat.Indexed8;
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb: return Imaging.PixelFormat.Bgra32;
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb: return Imaging.PixelFormat.Bgr32;
                default: return Imaging.PixelFormat.Bgr24;
            }
        }

        public override void Dispose() { _image.Dispose(); _data.Dispose(); }
    }

    public class TiffDecoder : RasterDecoderBase { public TiffDecoder(Stream s) : base(s) { } public override string Name => "Tiff"; }
    public class JpegDecoder : RasterDecoderBase { public JpegDecoder(Stream s) : base(s) { } public override string Name => "Jpeg"; }
    public class PngDecoder : RasterDecoderBase { public PngDecoder(Stream s) : base(s) { } public override string Name => "Png"; }
    public class BmpDecoder : RasterDecoderBase { public BmpDecoder(Stream s) : base(s) { } public override string Name => "Bmp"; }
    public class GifDecoder : RasterDecoderBase { public GifDecoder(Stream s) : base(s) { } public override string Name => "Gif"; }
}

namespace Vintasoft.Imaging.Codecs.ImageFiles.Tiff
{
    public enum TiffCompression { Auto, None, Ccitt3, Ccitt4, Lzw, Jpeg, Zip, PackBits }
}

namespace Vintasoft.Imaging.Codecs.Encoders
{
    public enum AnnotationsFormat { None, VintasoftBinary, VintasoftXmp, Wang }

    public abstract class EncoderBase : IDisposable
    {
        public bool CreateNewFile { get; set; } = true;
        public bool SaveAndSwitchSource { get; set; }
        public AnnotationsFormat AnnotationsFormat { get; set; }

        /// <summary>Writes the images to the stream; <paramref name="saving"/> is told of each image first.</summary>
        internal abstract void SaveImages(IList<VintasoftImage> images, Stream stream, Action<VintasoftImage, int> saving);

        public virtual void Dispose() { }
    }

    public class TiffEncoderSettings
    {
        public TiffCompression Compression { get; set; } = TiffCompression.Auto;
        public ChangePixelFormatToBlackWhiteCommand BinarizationCommand { get; set; }
    }

    public class TiffEncoder : EncoderBase
    {
        public TiffEncoderSettings Settings { get; set; } = new TiffEncoderSettings();

        internal override void SaveImages(IList<VintasoftImage> images, Stream stream, Action<VintasoftImage, int> saving)
        {
            var pages = new Bitmap[images.Count];
            var bilevel = new bool[images.Count];
            // Only the CCITT choices change anything here; Lzw, Jpeg, Zip and None still give
            // PackBits pages, unlike the library, which writes the compression asked for.
            bool ccitt = Settings.Compression == TiffCompression.Ccitt3 || Settings.Compression == TiffCompression.Ccitt4;
            for (int i = 0; i < images.Count; i++)
            {
                saving?.Invoke(images[i], i);
                var image = images[i];
                bilevel[i] = image.PixelFormat == Imaging.PixelFormat.BlackWhite || ccitt;
                if (bilevel[i] && image.PixelFormat != Imaging.PixelFormat.BlackWhite)
                    pages[i] = (Settings.BinarizationCommand ?? new ChangePixelFormatToBlackWhiteCommand()).Binarize(image.Bitmap);
                else
                    pages[i] = image.Bitmap;
            }
            Aspose.Imaging.TiffWriter.Write(pages, bilevel, stream);
            for (int i = 0; i < pages.Length; i++)
                if (!ReferenceEquals(pages[i], images[i].Bitmap)) pages[i].Dispose();
        }
    }

    public class JpegEncoderSettings
    {
        public int Quality { get; set; } = 90;
        public bool CopyExifMetadata { get; set; }
        public bool CreateThumbnail { get; set; }
    }

    public class JpegEncoder : EncoderBase
    {
        public JpegEncoderSettings Settings { get; set; } = new JpegEncoderSettings();

        /// <summary>
        /// CopyExifMetadata and CreateThumbnail are never read in this stub, so no metadata or
        /// thumbnail is written, unlike the library.
        /// </summary>
        internal override void SaveImages(IList<VintasoftImage> images, Stream stream, Action<VintasoftImage, int> saving)
        {
            if (images.Count != 1) throw new ImagingException("A JPEG file holds exactly one image.");
            saving?.Invoke(images[0], 0);
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            using (var rgb = new Bitmap(images[0].Width, images[0].Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                rgb.SetResolution(images[0].Resolution.Horizontal, images[0].Resolution.Vertical);
                using (var g = Graphics.FromImage(rgb))
                {
                    g.Clear(Color.White);
                    g.DrawImage(images[0].Bitmap, new Rectangle(0, 0, rgb.Width, rgb.Height));
                }
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Settings.Quality);
                rgb.Save(stream, codec, parameters);
            }
        }
    }
}
