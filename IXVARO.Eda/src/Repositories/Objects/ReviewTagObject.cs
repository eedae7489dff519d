/*
 * Links a review tag record's ID to a tag's ID, name and review tag type.
 */
using IXVARO.Eda.Models.ReviewProjects;

namespace IXVARO.Eda.Repositories.Objects
{
    internal class ReviewTagObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public ReviewTagType ReviewTagType { get; set; }

        public int TagId { get; set; }
    }
}
