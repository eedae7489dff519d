/*
 * Reports whether lookup is possible and maps file type ids to strings.
 */
namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    public interface IIxvaroCaseSourceAppManager
    {
        bool CanGetSourceApp();
        string GetSourceApp(int fileTypeId);
    }
}
