namespace IXVARO.Eda.Licensing.Clients.SuperPro.Services.DateRetreivers
{
    /// <summary>
    /// Reads the date the key was last run.
    /// </summary>
    internal interface ISuperProLastRunDateRetriever : ISuperProDateRetriever
    {
    }
}
