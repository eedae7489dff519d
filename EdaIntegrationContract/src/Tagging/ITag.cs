/*
 * A named tag: the Id is read-only and only the Name can be changed.
 */
namespace EdaIntegrationContract.Tagging
{
    public interface ITag
    {
        int Id { get; }
        string Name { get; set; }
    }
}
