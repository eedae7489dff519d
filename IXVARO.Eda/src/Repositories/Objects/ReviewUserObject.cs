using System;

namespace IXVARO.Eda.Repositories.Objects
{
    /// <summary>
    /// One row for each pair of review and assigned user.
    /// </summary>
    internal class ReviewUserObject
    {
        /// <summary>
        /// The ID of the review this user is assigned to
        /// </summary>
        public int ReviewId { get; set; }

        /// <summary>
        /// The user ID of the user assigned to the review project
        /// </summary>
        public Guid UserId { get; set; }
    }
}
