/*
 * Exposes the read-only location string of the web instance.
 */
namespace IXVARO.Eda.Models.ReviewProjects
{
    public interface IEdaWebLocation
    {
        string Location { get; }
    }
}
