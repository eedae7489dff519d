/*
 * Shared file state: existence, path, export status and source-app file type number.
 */
namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroExportFile
    {
        public bool FileExists { get; set; }
        public string FilePath { get; set; }
        public bool FileExported { get; set; }
        public int SourceAppFileType { get; set; }
    }
}
