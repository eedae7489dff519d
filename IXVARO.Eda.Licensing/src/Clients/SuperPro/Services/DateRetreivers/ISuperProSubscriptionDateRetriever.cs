namespace IXVARO.Eda.Licensing.Clients.SuperPro.Services.DateRetreivers
{
    /// <summary>
    /// Reads the subscription expiry stored on the key.
    /// </summary>
    internal interface ISuperProSubscriptionDateRetriever : ISuperProDateRetriever
    {
    }
}
