using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace IxvaroMetadataLib
{
    /// <summary>
    /// Reads the EXIF tags of a JPEG or TIFF image through System.Drawing's property items. Only
    /// tags listed in SupportedTags are reported, under their field names, in the order the image
    /// holds them.
    /// </summary>
    internal class ExifMetadataReader : IMetadataReader
    {
        private const string CATEGORY = "EXIF";
        private const string EXIF_DATE_FORMAT = "yyyy:MM:dd HH:mm:ss";

        // DateTime, DateTimeOriginal and DateTimeDigitized
        private static readonly HashSet<int> DateTags = new HashSet<int> { 306, 36867, 36868 };

        /// <summary>
        /// A lookup that gives null, or an item with no value, is skipped.
        /// </summary>
        private static readonly SupportedTags Tags = new SupportedTags();

        /// <summary>
        /// The same instance is cleared and returned on every call, so a result held from an
        /// earlier call is overwritten.
        /// </summary>
        private DocumentProperties _items;

        public DocumentProperties GetDocumentPropertiesFromFile(string filename, PropertyFlags flag)
        {
            // The image is disposed inside ExtractMetadata, which releases the file.
            ExtractMetadata(() => Image.FromFile(filename), flag);
            return _items;
        }

        public DocumentProperties GetDocumentPropertiesFromStream(byte[] buffer, PropertyFlags flag)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                // The stream outlives the image, because the image is disposed inside
                // ExtractMetadata before the stream is.
                ExtractMetadata(() => Image.FromStream(ms, false, false), flag);
            }

            return _items;
        }

        /// <summary>
        /// A file is opened by name: under Mono, libgdiplus reads EXIF only from image files, not
        /// from streams.
        /// </summary>
        private void ExtractMetadata(Func<Image> open, PropertyFlags flags)
        {
            Image image;
            try
            {
                // If opening fails, only the message is kept; the original exception is not
                // attached.
                image = open();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Unable to open the image.\n<Error>: {0}", ex.Message));
            }

            if (_items == null)
            {
                _items = new DocumentProperties();
            }

            // Cleared before the flag check, so a call without STANDARD_PROPERTIES returns an
            // empty collection.
            _items.Clear();

            using (image)
            {
                // The image is still opened first, so an unreadable file throws even when no
                // properties are requested.
                if ((flags & PropertyFlags.STANDARD_PROPERTIES) == 0)
                {
                    return;
                }

                foreach (PropertyItem item in image.PropertyItems)
                {
                    ExifTag tag = (ExifTag)Tags[item.Id];
                    if (tag == null || item.Value == null)
                    {
                        continue;
                    }

                    PropertyType type;
                    string value = FormatValue(item, out type);
                    // Only ASCII date tags are reformatted; text that does not parse is kept with
                    // the String type.
                    if (type == PropertyType.String && DateTags.Contains(item.Id))
                    {
                        DateTime date;
                        if (DateTime.TryParseExact(value, EXIF_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        {
                            // 12-hour clock with AM/PM, the same layout the Excel reader writes.
                            value = date.ToString("yyyy-MM-dd hh:mm:ss tt", CultureInfo.InvariantCulture);
                            type = PropertyType.DateTime;
                        }
                    }

                    _items.Add(new DocumentProperty(tag.FieldName, value, type, CATEGORY, false));
                }
            }
        }

        /// <summary>
        /// Turns the raw bytes into text by EXIF type: ASCII as a string, integers and rationals as
        /// numbers (several values joined with ", "), other types as ASCII when printable, else hex.
        /// </summary>
        private static string FormatValue(PropertyItem item, out PropertyType type)
        {
            byte[] v = item.Value;
            var parts = new List<string>();
            switch (item.Type)
            {
                case 2: // ASCII
                    type = PropertyType.String;
                    // Trailing NUL terminators are removed first, then surrounding whitespace.
                    return Encoding.ASCII.GetString(v).TrimEnd('\0').Trim();
                case 1: // BYTE
                    type = PropertyType.Number;
                    foreach (byte b in v) parts.Add(b.ToString(CultureInfo.InvariantCulture));
                    break;
                case 3: // SHORT
                    type = PropertyType.Number;
                    // Trailing bytes that do not fill a whole value are ignored.
                    for (int i = 0; i + 2 <= v.Length; i += 2) parts.Add(BitConverter.ToUInt16(v, i).ToString(CultureInfo.InvariantCulture));
                    break;
                case 4: // LONG
                    type = PropertyType.Number;
                    for (int i = 0; i + 4 <= v.Length; i += 4) parts.Add(BitConverter.ToUInt32(v, i).ToString(CultureInfo.InvariantCulture));
                    break;
                case 9: // SLONG
                    type = PropertyType.Number;
                    for (int i = 0; i + 4 <= v.Length; i += 4) parts.Add(BitConverter.ToInt32(v, i).ToString(CultureInfo.InvariantCulture));
                    break;
                case 5: // RATIONAL
                    type = PropertyType.Double;
                    // Each rational takes 8 bytes: numerator, then denominator.
                    for (int i = 0; i + 8 <= v.Length; i += 8)
                    {
                        byte[] pair = new byte[8];
                        Array.Copy(v, i, pair, 0, 8);
                        parts.Add(new URational(pair).ToDouble().ToString(CultureInfo.InvariantCulture));
                    }
                    break;
                case 10: // SRATIONAL
                    type = PropertyType.Double;
                    for (int i = 0; i + 8 <= v.Length; i += 8)
                    {
                        double numerator = BitConverter.ToInt32(v, i);
                        double denominator = BitConverter.ToInt32(v, i + 4);
                        // Rounded to two places, e.g. -1/3 gives -0.33; a zero denominator gives
                        // an infinity or NaN, not an exception.
                        parts.Add(Math.Round(numerator / denominator, 2).ToString(CultureInfo.InvariantCulture));
                    }
                    break;
                default: // UNDEFINED and anything else
                    type = PropertyType.Blob;
                    // An empty value counts as not printable and formats as an empty string.
                    bool printable = v.Length > 0;
                    foreach (byte b in v)
                    {
                        // NUL bytes are allowed as padding and are trimmed from the end below.
                        if ((b < 0x20 || b > 0x7E) && b != 0) { printable = false; break; }
                    }
                    // The hex form separates bytes with dashes, e.g. 0x01 0xFF gives "01-FF".
                    return printable ? Encoding.ASCII.GetString(v).TrimEnd('\0') : BitConverter.ToString(v);
            }

            // Multiple values are joined, e.g. SHORT values 1 and 2 give "1, 2".
            return string.Join(", ", parts);
        }
    }
}
