namespace IXVARO.Eda.Repositories
{
    /// <summary>
    /// Marks a repository over one case's database; <see cref="CaseRepositoryFactory"/> finds the
    /// classes that carry it and builds them from the case.
    /// </summary>
    public interface ICaseRepository
    {
    }
}
