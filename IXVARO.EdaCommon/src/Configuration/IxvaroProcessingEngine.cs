namespace IXVARO.EdaCommon.Configuration
{
    /// <summary>
    /// The engine that processes a case, as kept in [tblCases].[ProcessingEngine] (smallint): the
    /// EDA engine, or the legacy IXVARO direct/intercept engines; None when unknown.
    /// </summary>
    public enum IxvaroProcessingEngine : short
    {
        None = 0,
        Eda = 1,
        IxvaroDirect = 2,
        IxvaroIntercept = 3
    }
}
