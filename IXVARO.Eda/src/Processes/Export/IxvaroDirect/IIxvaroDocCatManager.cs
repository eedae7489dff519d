/*
 * Computes an int doc-cat code for one export load-file document.
 */
namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public interface IIxvaroDocCatManager
    {
        int GetDocCat(ExportLoadFileDocument exportDoc);
    }
}
