using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;
using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// Model for the Explore Recent Activity operations.
    /// </summary>
    internal sealed class EdaExploreRecentActivityModel : IEdaExploreRecentActivityModel
    {
        /// <summary>
        /// The repository to use for operations.
        /// </summary>
        private readonly IEdaExploreRecentActivityRepository EdaExploreRecentActivityRepo;

        /// <summary>
        /// Creates a new Explore Recent Activity model.
        /// </summary>
        /// <param name="edaExploreRecentActivityRepository">The repository to use for operations.</param>
        internal EdaExploreRecentActivityModel(IEdaExploreRecentActivityRepository edaExploreRecentActivityRepository)
        {
            // Stored without a null check; a null repository fails on the first activity call.
            EdaExploreRecentActivityRepo = edaExploreRecentActivityRepository;
        }

        /// <inheritdoc />
        public ICollection<EdaExploreRecentActivity> GetActivities(Guid userId, string? caseId)
        {
            // A null case id is allowed by the signature and is passed to the repository
            // unchanged.
            return EdaExploreRecentActivityRepo.GetActivities(userId, caseId);
        }

        /// <inheritdoc />
        public ICollection<EdaExploreRecentActivity> GetPreviousActivity(Guid userId, string? caseId)
        {
            // Same nullable case id rule as GetActivities; filtering by case is left to the
            // repository.
            return EdaExploreRecentActivityRepo.GetPreviousActivity(userId, caseId);
        }

        /// <inheritdoc />
        public void LogActivity(string title, string type, int resourceId, string caseId, Guid userId)
        {
            // Unlike the read methods, the case id here is non-nullable, so every logged activity
            // is tied to a case.
            EdaExploreRecentActivityRepo.LogActivity(title, type, resourceId, caseId, userId);
        }
    }
}
