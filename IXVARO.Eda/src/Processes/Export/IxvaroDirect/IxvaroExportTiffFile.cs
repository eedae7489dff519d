/*
 * Adds imaging details: page count and limit, image extension, annotation and redaction flags,
 * print job and status strings.
 */
namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroExportTiffFile : IxvaroExportFile
    {
        public bool HasPageLimit { get; set; }
        public string TiffStatus { get; set; }
        public int PageCount { get; set; }
        public string ImageExt { get; set; }
        public bool HasAnnotations { get; set; }
        public bool HasRedaction { get; set; }
        public string PrintJobName { get; set; }
        public string TextPStatus { get; set; }
    }
}
