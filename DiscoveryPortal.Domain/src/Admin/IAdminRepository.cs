/*
 * A storage contract for recording EULA acceptance and reading the current EULA state.
 */
namespace DiscoveryPortal.Domain.Admin;

public interface IAdminRepository
{
    void AcceptEula();

    EulaState GetEulaState();
}
