// Stand-in for the PixTools toolkit: image storages (files of one or more pages) and their pages.
// Pages are decoded by System.Drawing; colour format and compression of TIFF pages are read from
// their tags. Writing TIFF goes through the linked TIFF writer (PackBits, 1-bit or RGB).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PixTools.PixCore;

namespace PixTools.PixImaging
{
    public enum PixPDFRendering
    {
        NotSet,
        PdfRenderingImage,
        PdfRenderingText
    }

    public struct PixPDFRenderingSettings
    {
        public PixPDFRendering Rendering { get; set; }
    }

    public class PixReadFormats
    {
        public PixPDFRenderingSettings PDFRendering { get; set; }
    }

    public class PixWriteFormats
    {
        private static readonly ColorFormat[] TiffColors =
        {
            ColorFormat.BlackWhite1, ColorFormat.BlackWhite0, ColorFormat.Gray4White1, ColorFormat.Gray4White0,
            ColorFormat.Gray8White1, ColorFormat.Gray8White0, ColorFormat.Rgb
        };

        public ColorFormats GetColorFormats(PixFileType fileType)
        {
            var formats = new ColorFormats();
            if (fileType == PixFileType.TiffMultiPage)
            {
                foreach (var color in TiffColors)
                {
                    formats.Add(color, color.ToString());
                }
            }
            return formats;
        }

        public Compressions GetCompressions(PixFileType fileType, ColorFormat color)
        {
            var compressions = new Compressions();
            if (fileType == PixFileType.TiffMultiPage && TiffColors.Contains(color))
            {
                if (color.IsBlackWhite)
                {
                    compressions.Add(PixCompression.TiffCcittGroup4, "CCITT Group 4");
                    compressions.Add(PixCompression.TiffCcittGroup3, "CCITT Group 3");
                    compressions.Add(PixCompression.TiffCcitt1d, "CCITT 1D");
                }
                else
                {
                    compressions.Add(PixCompression.JpgBaselineWithYcbCr, "JPEG");
                }
                compressions.Add(PixCompression.TiffLzw, "LZW");
                compressions.Add(PixCompression.TiffPackBits, "PackBits");
                compressions.Add(PixCompression.None, "None");
            }
            return compressions;
        }
    }

    public enum OpenFileMode
    {
        Default,
        TiffLittleEndian,
        TiffBigEndian
    }

    public class PixCompressionSettings
    {
        public PixCompressionSettings(ColorFormat encodeTo, PixCompression compression)
        {
            ColorFormat = encodeTo;
            Compression = compression;
        }

        public ColorFormat ColorFormat { get; }

        public PixCompression Compression { get; }
    }

    public class PixStorageInformation
    {
        internal PixStorageInformation(PixCompressionSettings original)
        {
            OriginalCompressionSettings = original;
            CompressionSettings = original;
        }

        /// <summary>How the page is stored in its file.</summary>
        public PixCompressionSettings OriginalCompressionSettings { get; }

        /// <summary>How the page would be stored now; the same as the original here.</summary>
        public PixCompressionSettings CompressionSettings { get; }
    }

    public class PixImage : IDisposable
    {
        internal PixImage(Bitmap bitmap, PixStorageInformation info)
        {
            Bitmap = bitmap;
            StorageInformation = info;
        }

        internal Bitmap Bitmap { get; private set; }

        public int Width => Live.Width;

        public int Height => Live.Height;

        public PixStorageInformation StorageInformation { get; }

        public bool IsDisposed { get; private set; }

        private Bitmap Live => IsDisposed ? throw new ObjectDisposedException(nameof(PixImage)) : Bitmap;

        internal Bitmap GetBitmap() => Live;

        public void Dispose()
        {
            if (!IsDisposed)
            {
                Bitmap.Dispose();
                IsDisposed = true;
            }
        }
    }

    /// <summary>The pages of a storage; a page that was disposed is decoded again when asked for.</summary>
    public class PixImageCollection
    {
        private readonly PixImageStorage _storage;
        private readonly Dictionary<int, PixImage> _pages = new Dictionary<int, PixImage>();

        internal PixImageCollection(PixImageStorage storage)
        {
            _storage = storage;
        }

        public int Count => _storage.PageCount;

        public PixImage this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                if (!_pages.TryGetValue(index, out var page) || page.IsDisposed)
                {
                    page = _storage.DecodePage(index);
                    _pages[index] = page;
                }
                return page;
            }
        }

        internal void DisposeAll()
        {
            foreach (var page in _pages.Values)
            {
                page.Dispose();
            }
            _pages.Clear();
        }
    }

    public class PixImageStorage : IDisposable
    {
        private const int TagBitsPerSample = 258, TagCompression = 259, TagPhotometric = 262;

        private readonly string _path;
        private readonly PixFileType _writeType;
        private readonly List<(Bitmap Page, bool BlackWhite)> _written = new List<(Bitmap, bool)>();
        private MemoryStream _data;
        private Image _image;
        private bool _writing;

        public static PixReadFormats SupportedReadFormats { get; } = new PixReadFormats();

        public static PixWriteFormats SupportedWriteFormats { get; } = new PixWriteFormats();

        private PixImageStorage(string path, PixFileType writeType, bool writing)
        {
            _path = path;
            _writeType = writeType;
            _writing = writing;
            Images = new PixImageCollection(this);
        }

        public PixFileType FileType { get; private set; }

        public PixImageCollection Images { get; }

        internal int PageCount { get; private set; }

        /// <summary>
        /// Opens a file for reading. A file System.Drawing can't decode (PDF among them) opens with
        /// file type None and no pages.
        /// </summary>
        public static PixImageStorage Open(string fileName)
        {
            var storage = new PixImageStorage(fileName, PixFileType.None, false);
            storage._data = new MemoryStream(File.ReadAllBytes(fileName));
            try
            {
                storage._image = Image.FromStream(storage._data);
                storage.FileType = TypeOf(storage._image.RawFormat);
                storage.PageCount = storage._image.FrameDimensionsList.Contains(FrameDimension.Page.Guid)
                    ? storage._image.GetFrameCount(FrameDimension.Page)
                    : 1;
            }
            catch (ArgumentException)
            {
                storage.FileType = PixFileType.None;
                storage.PageCount = 0;
            }
            return storage;
        }

        /// <summary>Creates a new file; the pages appended are written when the file is closed.</summary>
        public static PixImageStorage Create(string fileName, PixFileType fileType)
        {
            if (fileType != PixFileType.TiffMultiPage)
            {
                throw new NotSupportedException("The stand-in writes TIFF files only.");
            }
            return new PixImageStorage(fileName, fileType, true) { FileType = fileType };
        }

        /// <summary>Writes one page to a new file.</summary>
        public static void Save(PixImage image, PixFileType fileType, string fileName, PixCompressionSettings settings, OpenFileMode mode)
        {
            using (var storage = Create(fileName, fileType))
            {
                storage.Append(image, settings);
                storage.CloseFile();
            }
        }

        /// <summary>Adds a page, converted to the colour format of the settings.</summary>
        public void Append(PixImage image, PixCompressionSettings settings)
        {
            if (!_writing)
            {
                throw new InvalidOperationException("The storage is not open for writing.");
            }
            var source = image.GetBitmap();
            var page = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
            if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
            {
                page.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            }
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                g.DrawImage(source, 0, 0, source.Width, source.Height);
            }
            if (settings.ColorFormat.BitsPerPixel == 4 || settings.ColorFormat.BitsPerPixel == 8)
            {
                ToGray(page);
            }
            _written.Add((page, settings.ColorFormat.IsBlackWhite));
            PageCount = _written.Count;
        }

        /// <summary>Writes the appended pages (when writing) and releases the file.</summary>
        public void CloseFile()
        {
            if (_writing)
            {
                using (var stream = File.Create(_path))
                {
                    Aspose.Imaging.TiffWriter.Write(_written.Select(p => p.Page).ToArray(), _written.Select(p => p.BlackWhite).ToArray(), stream);
                }
                _writing = false;
            }
            Release();
        }

        public void Dispose()
        {
            Release();
        }

        internal PixImage DecodePage(int index)
        {
            if (_image == null)
            {
                throw new InvalidOperationException("The storage is closed.");
            }
            if (PageCount > 1)
            {
                _image.SelectActiveFrame(FrameDimension.Page, index);
            }
            var bitmap = new Bitmap(_image);
            if (_image.HorizontalResolution > 0 && _image.VerticalResolution > 0)
            {
                bitmap.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
            }
            return new PixImage(bitmap, new PixStorageInformation(ReadSettings(_image, FileType)));
        }

        private void Release()
        {
            Images.DisposeAll();
            foreach (var page in _written)
            {
                page.Page.Dispose();
            }
            _written.Clear();
            _image?.Dispose();
            _image = null;
            _data?.Dispose();
            _data = null;
        }

        private static PixFileType TypeOf(ImageFormat format)
        {
            if (format.Guid == ImageFormat.Tiff.Guid) return PixFileType.TiffMultiPage;
            if (format.Guid == ImageFormat.Jpeg.Guid) return PixFileType.Jpeg;
            if (format.Guid == ImageFormat.Png.Guid) return PixFileType.Png;
            if (format.Guid == ImageFormat.Bmp.Guid) return PixFileType.Bmp;
            if (format.Guid == ImageFormat.Gif.Guid) return PixFileType.Gif;
            return PixFileType.None;
        }

        /// <summary>
        /// The colour format and compression the page is stored with: from the TIFF tags where
        /// the file has them, else from the decoded pixel format.
        /// </summary>
        private static PixCompressionSettings ReadSettings(Image image, PixFileType type)
        {
            int bits = Tag(image, TagBitsPerSample, -1);
            int photometric = Tag(image, TagPhotometric, -1);
            int compression = Tag(image, TagCompression, -1);

            ColorFormat color;
            if (bits == 1 || image.PixelFormat == PixelFormat.Format1bppIndexed)
                color = photometric == 0 ? ColorFormat.BlackWhite0 : ColorFormat.BlackWhite1;
            else if (bits == 4 && photometric <= 1)
                color = photometric == 0 ? ColorFormat.Gray4White0 : ColorFormat.Gray4White1;
            else if (bits == 8 && photometric <= 1 && photometric >= 0)
                color = photometric == 0 ? ColorFormat.Gray8White0 : ColorFormat.Gray8White1;
            else if (photometric == 6 || type == PixFileType.Jpeg)
                color = ColorFormat.YCbCr;
            else
                color = ColorFormat.Rgb;

            PixCompression pixCompression;
            switch (compression)
            {
                case 2: pixCompression = PixCompression.TiffCcitt1d; break;
                case 3: pixCompression = PixCompression.TiffCcittGroup3; break;
                case 4: pixCompression = PixCompression.TiffCcittGroup4; break;
                case 5: pixCompression = PixCompression.TiffLzw; break;
                case 6:
                case 7: pixCompression = PixCompression.JpgBaselineWithYcbCr; break;
                case 8:
                case 32946: pixCompression = PixCompression.Deflate; break;
                case 32773: pixCompression = PixCompression.TiffPackBits; break;
                default:
                    pixCompression = type == PixFileType.Jpeg ? PixCompression.JpgBaselineWithYcbCr
                        : type == PixFileType.Png ? PixCompression.Deflate
                        : PixCompression.None;
                    break;
            }
            return new PixCompressionSettings(color, pixCompression);
        }

        /// <summary>The first value of a SHORT tag of the active frame, or the fallback.</summary>
        private static int Tag(Image image, int id, int fallback)
        {
            if (Array.IndexOf(image.PropertyIdList, id) < 0)
            {
                return fallback;
            }
            var item = image.GetPropertyItem(id);
            return item.Value != null && item.Value.Length >= 2 ? BitConverter.ToUInt16(item.Value, 0) : fallback;
        }

        private static void ToGray(Bitmap page)
        {
            for (int y = 0; y < page.Height; y++)
            {
                for (int x = 0; x < page.Width; x++)
                {
                    var c = page.GetPixel(x, y);
                    int l = (c.R * 299 + c.G * 587 + c.B * 114) / 1000;
                    page.SetPixel(x, y, Color.FromArgb(l, l, l));
                }
            }
        }
    }
}
