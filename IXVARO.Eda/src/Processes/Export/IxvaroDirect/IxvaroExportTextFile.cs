/*
 * Adds text details: a full-text index byte plus OCR, text-source and extraction status strings.
 */
namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroExportTextFile : IxvaroExportFile
    {
        public byte FtIndex { get; set; }
        public string OcrStatus { get; set; }
        public string TextSource { get; set; }
        public string TextXStatus { get; set; }
    }
}
