/*
 * Takes the case once through InitializeCase and exposes it as EdaCase, unlike
 * ICaseRepositoryFactory.
 */
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Repositories
{
    public interface IEdaCaseRepositoryFactory
    {
        IEdaCase EdaCase { get; }

        T CreateCaseRepository<T>() where T : ICaseRepository;
        void InitializeCase(IEdaCase edaCase);
    }
}
