using IXVARO.Eda.Models.Tagging;

namespace IXVARO.Eda.Tagging
{
    /// <summary>
    /// A tagging model that also answers for the "untagged" pseudo tag.
    /// </summary>
    public interface IUntaggedTagModelDecorator : IEdaTaggingModel
    {
    }
}
