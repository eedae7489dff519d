namespace IXVARO.EdaData;

/// <summary>
/// Marks a source of the engine's repositories; the database provider adds its members.
/// </summary>
public interface IEdaRepositoryProvider
{
}
