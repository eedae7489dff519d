/*
 * Reads and records EULA acceptance by passing both calls straight through to the injected admin
 * repository, adding no logic of its own.
 */
namespace DiscoveryPortal.Domain.Admin;

public sealed class AdminManager
{
    private readonly IAdminRepository adminRepository;

    public AdminManager(IAdminRepository adminRepository) => this.adminRepository = adminRepository;

    public EulaState GetEulaState()
    {
        var eulaState = adminRepository.GetEulaState();

        return eulaState;
    }

    public void AcceptEula() => adminRepository.AcceptEula();
}
