/*
 * Stores and fetches credentials, either globally or per job ID, reading them back as a chosen
 * Credentials subtype.
 */
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Domain;

public interface ICredentialRepository
{
    T Get<T>() where T : Credentials;

    T GetJobCredentials<T>(JobDefinitionId jobId) where T : Credentials;

    void Store(Credentials credentials);

    void StoreJobCredentials(JobDefinitionId jobId, Credentials credentials);
}
