/*
 * Parses one LFP annotation record into page position, page size and font settings, and rejects
 * any line that does not match the expected layout. Create splits the line in stages: on the start
 * character into two halves, the left half on commas, the right half on the break character, and
 * its pieces on '^' and '|'. Each failed count or value check returns null, and LfpFileParser then
 * skips the line. The font size is rescaled by the given Y resolution, which falls back to 600
 * when zero is passed.
 */
using System;

namespace VELMELIA.LoadFileParser.DataObjects
{
    public sealed class LfpAnnotationData
    {
        public int AnnotationSize { get; set; }

        public int AnnotationX { get; set; }

        public int AnnotationY { get; set; }

        public FontColorData FontColors { get; set; } = new FontColorData(0, 0, 0);

        public string FontName { get; set; } = string.Empty;

        public int FontSize { get; set; }

        public bool IsBold { get; set; }

        public bool IsItalic { get; set; }

        public int PageHeight { get; set; }

        public string PageId { get; set; } = string.Empty;

        public int PageWidth { get; set; }

        public int YResolution { get; set; } = YResolutionDefault;

        private const char BreakChar = '\u0016';

        private const char StartChar = '\u001E';

        private const int YResolutionDefault = 600;

        public static LfpAnnotationData Create(string line, int yRes)
        {
            // Only zero is replaced; any other value, including a negative one, is used as given.
            if (yRes == 0) yRes = YResolutionDefault;

            // Split record into left & right sides of start char.
            var parts = line.Split(new[] { StartChar }, StringSplitOptions.RemoveEmptyEntries);
            // Because empty entries are removed, exactly one start character with text on both
            // sides is required.
            if (parts.Length != 2) return null;

            // Process left side.
            var leftProperties = parts[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The left side must be exactly three comma fields: the literal AN, the page id and
            // the literal N.
            if (leftProperties.Length != 3 || leftProperties[0] != "AN" || leftProperties[2] != "N")
                return null;

            // Get annotation page id.
            var pageId = leftProperties[1];

            // Split the right part into annotation data and page id
            var rightProperties = parts[1].Split(new[] { BreakChar }, StringSplitOptions.RemoveEmptyEntries);
            if (rightProperties.Length != 3) return null;

            // Verify the annotation ID part.
            var idParts = rightProperties[2].Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
            // The trailing '^' pair must repeat the page id from the left side, otherwise the
            // record is rejected.
            if (idParts.Length != 2 || idParts[1] != pageId) return null;

            var properties = rightProperties[0].Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
            // Empty '^' fields are dropped before counting, so a blank property lowers the count
            // below 12 and rejects the line.
            if (properties.Length != 12) return null;

            if (!int.TryParse(properties[2], out var annotationX)) return null;
            if (!int.TryParse(properties[3], out var annotationY)) return null;
            if (!int.TryParse(properties[4], out var pageWidth)) return null;
            if (!int.TryParse(properties[5], out var pageHeight)) return null;

            if (!int.TryParse(properties[11], out var fontColor)) return null;
            // The font color is one packed integer with red in the lowest byte: 255 gives red 255,
            // 65280 gives green 255, 16711680 gives blue 255.
            var red = (byte)(fontColor & 0xFF);
            var green = (byte)((fontColor >> 8) & 0xFF);
            var blue = (byte)((fontColor >> 16) & 0xFF);

            var fontProperties = properties[0].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (fontProperties.Length != 5) return null;
            if (!int.TryParse(fontProperties[0], out var annotationSize)) return null;
            // Scales by 90 over the resolution and rounds midpoints to even: size 100 at 600 gives
            // 15, while size 30 gives 4.5, which rounds to 4.
            var fixedFontSize = (int)Math.Round(annotationSize * 90d / yRes);
            // Style code 10 sets bold, 6 sets italic and 14 sets both; any other code leaves both
            // false.
            var isBold = fontProperties[1] == "10" || fontProperties[1] == "14";
            var isItalic = fontProperties[1] == "6" || fontProperties[1] == "14";

            // Create and return new annotation data object.
            var annotationData = new LfpAnnotationData
            {
                AnnotationSize = annotationSize,
                AnnotationX = annotationX,
                AnnotationY = annotationY,
                FontColors = new FontColorData(red, green, blue),
                FontName = fontProperties[4],
                FontSize = fixedFontSize,
                IsBold = isBold,
                IsItalic = isItalic,
                PageHeight = pageHeight,
                PageId = pageId,
                PageWidth = pageWidth,
                YResolution = yRes
            };

            return annotationData;
        }
    }
}
