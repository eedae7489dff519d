namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public interface IIxvaroSourceFileNameManager
    {
        /// <summary>
        /// Works out the file and source names used in IXVARO and whether the email came from a mail
        /// store.
        /// </summary>
        string GetIxvaroFileName(ExportLoadFileDocument exportDoc);
        string GetIxvaroSourceFile(ExportLoadFileDocument exportDoc);
        bool IsEmailFromMailStore(ExportLoadFileDocument exportDoc);
        bool IsFromMimeMailStore(ExportLoadFileDocument exportDoc);
    }
}
