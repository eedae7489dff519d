/*
 * Contract for checking whether a license server named by string can be reached, connecting to it,
 * and checking that the connection is valid.
 */
namespace IXVARO.Licensing.Models
{
    internal interface IConnectionModel
    {
        bool CanConnect(string licenseServer);

        void Connect(string licenseServer);

        bool IsConnectionValid(string licenseServer);
    }
}
