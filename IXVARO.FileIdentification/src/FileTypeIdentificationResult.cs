/*
 * Carries the outcome of identifying one file: a numeric type code with its description and
 * extension, file and Office categories, MIME type, a wiped-data flag and an accuracy value.
 */
namespace IXVARO.FileIdentification
{
    public class FileTypeIdentificationResult
    {
        public int FileType { get; set; }

        public string FileTypeActiveExtension { get; set; }

        public string FileTypeDescription { get; set; }

        public FileCategory FileCategory { get; set; }

        public OfficeCategory OfficeCategory { get; set; }

        public string MimeType { get; set; }

        public bool IsWipedData { get; set; }

        public float Accuracy { get; set; }
    }
}
