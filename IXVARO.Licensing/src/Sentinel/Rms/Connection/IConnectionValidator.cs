/*
 * Contract that reports whether a connection to the named license server already exists.
 */
namespace IXVARO.Licensing.Sentinel.Rms.Connection
{
    internal interface IConnectionValidator
    {
        bool IsAlreadyConnected(string licenseServer);
    }
}
