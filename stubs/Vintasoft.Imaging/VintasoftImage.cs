// Stand-in for VintaSoft Imaging: the image, its source information and the image collection.
// Pixels live in a 32-bit ARGB System.Drawing bitmap; the VintaSoft pixel format is kept beside
// it, and format changes really reduce the pixel values (black-white, gray). A vector source (a PDF
// page) is rendered lazily by its decoder at the collection's rendering resolution.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Vintasoft.Imaging.Codecs.Decoders;
using Vintasoft.Imaging.Codecs.Encoders;

namespace Vintasoft.Imaging
{
    public class ImageSourceInfo
    {
        internal ImageSourceInfo(DecoderBase decoder, int pageIndex, string filename)
        { Decoder = decoder; PageIndex = pageIndex; Filename = filename; }
        public DecoderBase Decoder { get; internal set; }
        public int PageIndex { get; }
        public string Filename { get; }
    }

    public class VintasoftImage : IDisposable
    {
        private Bitmap _bitmap;
        private PixelFormat _pixelFormat;
        private Resolution _resolution;
        private bool _vector;

        /// <summary>Creates a new black image.</summary>
        public VintasoftImage(int width, int height, PixelFormat pixelFormat)
        {
            _bitmap = NewBitmap(width, height, new Resolution(96, 96));
            using (var g = Graphics.FromImage(_bitmap)) g.Clear(Color.Black);
            _pixelFormat = pixelFormat;
            _resolution = new Resolution(96, 96);
            SourceInfo = new ImageSourceInfo(null, 0, null);
        }

        internal VintasoftImage(DecoderBase decoder, int pageIndex, string filename, ImageCollection owner)
        {
            SourceInfo = new ImageSourceInfo(decoder, pageIndex, filename);
            Owner = owner;
            _vector = decoder.IsVector;
            if (!_vector)
                SetRaster(decoder.RenderPage(pageIndex, null), decoder.GetPixelFormat(pageIndex));
        }

        internal ImageCollection Owner { get; set; }

        public Guid Guid { get; } = Guid.NewGuid();
        public object Tag { get; set; }
        public ImageSourceInfo SourceInfo { get; }
        public bool IsVectorImage => _vector;
        public bool IsDisposed { get; private set; }

        public int Width => Bitmap.Width;
        public int Height => Bitmap.Height;

        public Resolution Resolution
        {
            get { EnsureRendered(); return _resolution; }
            set
            {
                EnsureRendered();
                _resolution = value;
                _bitmap.SetResolution(value.Horizontal, value.Vertical);
            }
        }

        public PixelFormat PixelFormat { get { EnsureRendered(); return _pixelFormat; } }

        /// <summary>The pixels (rendered first for a vector page).</summary>
        internal Bitmap Bitmap { get { EnsureRendered(); return _bitmap; } }

        internal RenderingSettings RenderingSettings => Owner?.RenderingSettings;

        private void EnsureRendered()
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(VintasoftImage));
            if (_bitmap != null) return;
            var rs = RenderingSettings ?? new RenderingSettings(new Resolution(96, 96));
            SetRaster(SourceInfo.Decoder.RenderPage(SourceInfo.PageIndex, rs), PixelFormat.Bgr24);
        }

        private void SetRaster(Bitmap decoded, PixelFormat format)
        {
            var res = new Resolution(decoded.HorizontalResolution, decoded.VerticalResolution);
            var bitmap = NewBitmap(decoded.Width, decoded.Height, res);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.DrawImage(decoded, new Rectangle(0, 0, decoded.Width, decoded.Height));
            }
            decoded.Dispose();
            _bitmap?.Dispose();
            _bitmap = bitmap;
            _resolution = res;
            _pixelFormat = format;
        }

        internal static Bitmap NewBitmap(int width, int height, Resolution resolution)
        {
            // The bitmap is always 32-bit ARGB whatever PixelFormat says, unlike VintaSoft, which
            // keeps the pixels in the image's own format.
            var bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bitmap.SetResolution(resolution.Horizontal, resolution.Vertical);
            return bitmap;
        }

        /// <summary>Replaces the pixels (the image becomes raster).</summary>
        internal void SetBitmap(Bitmap bitmap, PixelFormat format)
        {
            if (!ReferenceEquals(bitmap, _bitmap)) _bitmap?.Dispose();
            bitmap.SetResolution(_resolution.Horizontal, _resolution.Vertical);
            _bitmap = bitmap;
            _pixelFormat = format;
            _vector = false;
        }

        /// <summary>Marks a raster image (after drawing on a vector page) as no longer vector.</summary>
        internal void Rasterize() { EnsureRendered(); _vector = false; }

        internal void SetPixelFormat(PixelFormat format) { EnsureRendered(); _pixelFormat = format; }

        /// <summary>
        /// Reloads the image from its source. Only a vector page is read again (its document may
        /// have been edited); the pixels of a raster image are its current state and stay.
        /// </summary>
        public void Reload(bool includeAllPages)
        {
            if (!_vector || _bitmap == null) return;
            _bitmap.Dispose();
            _bitmap = null;
        }

        public void Resize(int width, int height)
        {
            var bitmap = NewBitmap(width, height, Resolution);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(_bitmap, new Rectangle(0, 0, width, height));
            }
            SetBitmap(bitmap, _pixelFormat);
        }

        public Bitmap GetAsBitmap() => new Bitmap(Bitmap);

        public void Save(Stream stream, EncoderBase encoder) => encoder.SaveImages(new[] { this }, stream, null);

        public void Save(string filename, EncoderBase encoder)
        {
            using (var fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite)) Save(fs, encoder);
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            _bitmap?.Dispose();
            _bitmap = null;
        }
    }

    public class ImageCollection : IEnumerable<VintasoftImage>, IDisposable
    {
        private readonly List<VintasoftImage> _images = new List<VintasoftImage>();
        private readonly List<IDisposable> _sources = new List<IDisposable>();

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        internal RenderingSettings RenderingSettings { get; private set; }

        public int Count => _images.Count;
        public VintasoftImage this[int index] => _images[index];

        public void SetRenderingSettings(RenderingSettings settings) => RenderingSettings = settings;

        /// <summary>Adds every page of the file.</summary>
        public void Add(string filename)
        {
            var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            _sources.Add(stream);
            AddPages(stream, filename);
        }

        /// <summary>Adds every page of the stream.</summary>
        public void Add(Stream stream, bool disposeEncapsulatedObjects)
        {
            if (disposeEncapsulatedObjects) _sources.Add(stream);
            AddPages(stream, (stream as FileStream)?.Name);
        }

        private void AddPages(Stream stream, string filename)
        {
            DecoderBase decoder = DecoderBase.Create(stream);
            _sources.Add(decoder);
            for (int i = 0; i < decoder.PageCount; i++)
                _images.Add(new VintasoftImage(decoder, i, filename, this));
        }

        public void Add(VintasoftImage image)
        {
            if (image.Owner == null) image.Owner = this;
            _images.Add(image);
        }

        public void Clear() => _images.Clear();

        public void ClearAndDisposeItems()
        {
            foreach (var image in _images) image.Dispose();
            _images.Clear();
        }

        public int IndexOf(VintasoftImage image) => _images.IndexOf(image);

        /// <summary>Saves all images of the collection to the stream with the encoder.</summary>
        public void SaveSync(Stream stream, EncoderBase encoder)
            => encoder.SaveImages(_images, stream, (image, index) => ImageSaving?.Invoke(this, new ImageSavingEventArgs(image, index)));

        public IEnumerator<VintasoftImage> GetEnumerator() => _images.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            foreach (var source in _sources) source.Dispose();
            _sources.Clear();
        }
    }

    internal static class ListExtensions
    {
        public static List<T> ToList<T>(this List<T> list) => new List<T>(list);
    }
}
