/*
 * Builds a case repository of the requested type for a given case.
 */
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Repositories
{
    public interface ICaseRepositoryFactory
    {
        T CreateRepository<T>(IEdaCase edaCase) where T : ICaseRepository;
    }
}
