/*
 * Contract for a parameterless notification that the connection has been lost.
 */
namespace IXVARO.Licensing.Services.Feature
{
    internal interface IConnectionLostCallback
    {
        void OnConnectionLost();
    }
}
