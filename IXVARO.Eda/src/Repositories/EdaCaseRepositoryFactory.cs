using IXVARO.Eda.Models;

namespace IXVARO.Eda.Repositories
{
  /// <inheritdoc />
  /// <summary>
  ///   Provides access to repositories per EdaCase.
  ///   Currently, there can be only one Eda case per EDA environment, but that requirement
  ///   is temporary. It's expected that EDA will allow for more than once case soon. Therefore,
  ///   the requirement for being initialized with at least one case is a formal requirement
  ///   on their part.
  /// </summary>
  internal sealed class EdaCaseRepositoryFactory : IEdaCaseRepositoryFactory
  {
    private readonly ICaseRepositoryFactory _caseRepositoryFactory;

    public EdaCaseRepositoryFactory(ICaseRepositoryFactory caseRepositoryFactory)
    {
      _caseRepositoryFactory = caseRepositoryFactory;
    }

    /// <summary>
    /// This stays null until InitializeCase is called. Repositories created before then are built
    /// against a null case.
    /// </summary>
    public IEdaCase EdaCase { get; private set; }

    /// <summary>
    ///   Creates repositories of a different type. Repositories are built per case so that
    ///   every command built suggests which case DB it should be constructed against.
    /// </summary>
    public T CreateCaseRepository<T>() where T : ICaseRepository
    {
      // Every repository is bound to the current case, so it targets that case's database.
      return _caseRepositoryFactory.CreateRepository<T>(EdaCase);
    }

    /// <summary>
    /// Calling this again replaces the case. Repositories created earlier keep the case they were
    /// built with.
    /// </summary>
    public void InitializeCase(IEdaCase edaCase)
    {
      EdaCase = edaCase;
    }
  }
}
