namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Maps an EDA custodian name to the name used in the IXVARO case.
    /// </summary>
    public interface IIxvaroCustodianManager
    {
        string GetIxvaroCustodianName(string custodianName);
    }
}
