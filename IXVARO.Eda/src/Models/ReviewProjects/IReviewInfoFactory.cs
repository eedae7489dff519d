using IXVARO.Eda.Repositories.Objects;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Builds review info objects.
    /// </summary>
    internal interface IReviewInfoFactory
    {
        /// <summary>
        /// Creates the review info for administrators.
        /// </summary>
        /// <param name="reviewInfo">The stored review info.</param>
        /// <returns>The review info.</returns>
        ReviewInfo CreateAdminReviewInfo(AdminReviewInfoObject reviewInfo);

        /// <summary>
        /// Creates the review info of a user.
        /// </summary>
        /// <param name="reviewInfo">The stored user review info.</param>
        /// <returns>The user review info.</returns>
        UserReviewInfo CreateUserReviewInfo(UserReviewInfoObject reviewInfo);
    }
}
