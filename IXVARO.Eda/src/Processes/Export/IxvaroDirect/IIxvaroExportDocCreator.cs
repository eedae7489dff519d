namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public interface IIxvaroExportDocCreator
    {
        /// <summary>
        /// Turns an export document into a IXVARO export document, or into an error document.
        /// </summary>
        IxvaroExportDocument CreateIxvaroExportDocument(ExportLoadFileDocument exportDoc);
        IxvaroExportDocument CreateIxvaroExportErrorDoc(ExportLoadFileDocument exportDoc);
    }
}
