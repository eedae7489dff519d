/*
 * Holds a tag's ID, name and review tag type, together with whether it is applied.
 */
using IXVARO.Eda.Models.ReviewProjects;

namespace IXVARO.Eda.Repositories.Objects
{
    internal class ReviewBatchItemTagStateObject
    {
        public bool IsTagged { get; internal set; }
        public ReviewTagType ReviewTagType { get; internal set; }
        public int TagId { get; internal set; }
        public string TagName { get; internal set; }
    }
}
