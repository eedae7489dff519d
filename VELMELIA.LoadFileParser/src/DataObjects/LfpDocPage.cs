/*
 * Parses one LFP image record into a page with Bates number, field break, page count, volume and
 * image location; OCR and annotation data are attached later by LfpFileParser. Create returns null
 * when a field count or the page count does not parse, and LfpFileParser then ignores the line.
 */
namespace VELMELIA.LoadFileParser.DataObjects
{
    public sealed class LfpDocPage
    {
        public LfpAnnotationData AnnotationData { get; set; }

        public string BatesNumber { get; set; } = string.Empty;

        public string FieldBreak { get; set; } = string.Empty;

        public string ImageName { get; set; } = string.Empty;

        public string ImagePath { get; set; } = string.Empty;

        public ImageTypes ImageType { get; set; } = ImageTypes.Unknown;

        public LfpOcrPageData OcrPageData { get; set; }

        public string PageText { get; set; } = string.Empty;

        public int PageCount { get; set; }

        public string VolumeName { get; set; } = string.Empty;

        public static LfpDocPage Create(string line)
        {
            // This split keeps empty fields, so exactly five comma fields are needed; a comma
            // inside the image path or name makes the count fail.
            var parts = line.Split(',');

            // Verify that all required page information are available.
            if (parts.Length != 5 || parts[0] != "IM") return null;

            var batesNumber = parts[1];
            var fieldBreak = parts[2].Trim();
            if (!int.TryParse(parts[3], out var pageCount)) return null;

            var pageProperties = parts[4].Split(';');
            if (pageProperties.Length != 4) return null;

            // Trim removes every leading and trailing '@', so '@VOL01' gives 'VOL01'.
            var volume = pageProperties[0].Trim('@');
            var imagePath = pageProperties[1];
            var imageName = pageProperties[2];
            var imageType = ImageTypes.Unknown;
            // Only 4 maps to JPeg and 2 to Tiff; other numbers and non-numeric text stay Unknown.
            if (int.TryParse(pageProperties[3], out var imageTypeNumber))
            {
                if (imageTypeNumber == 4)
                    imageType = ImageTypes.JPeg;
                if (imageTypeNumber == 2)
                    imageType = ImageTypes.Tiff;
            }

            return new LfpDocPage
            {
                BatesNumber = batesNumber,
                FieldBreak = fieldBreak,
                ImageName = imageName,
                ImagePath = imagePath,
                ImageType = imageType,
                PageCount = pageCount,
                VolumeName = volume
            };
        }
    }
}
