using System;
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaRepository.CaseRepos.Operations;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Defines the data model class for interacting with content viewer activity in a case database.
    /// </summary>
    internal sealed class ContentViewerActivityModel : IContentViewerActivityModel
    {
        private readonly IContentViewerActivityRepository ContentViewerRepo;
        internal ContentViewerActivityModel(IContentViewerActivityRepository contentViewerActivityRepository)
        {
            ContentViewerRepo = contentViewerActivityRepository;
        }
        /// <summary>
        /// For a given user, get the last viewed date for each of the resources provided
        /// </summary>
        public IDictionary<int, DateTime?> BulkGetLastViewedDate(IEnumerable<int> resourceIds, string caseId,
            Guid userId)
        {
            return ContentViewerRepo.BulkGetLastViewedDate(resourceIds, caseId, userId);
        }
        /// <summary>
        /// Get the last date of content viewer activity for a given resource for a given user, if there is any
        /// </summary>
        public DateTime? GetLastViewedDate(int resourceId, string caseId, Guid userId)
        {
            return ContentViewerRepo.GetLastViewedDate(resourceId, caseId, userId);
        }
        /// <summary>
        /// Log content viewer activity for a particular user for a particular resource if it has not been logged previously.  
        /// If it has been logged previously, update the "updated" timestamp.
        /// </summary>
        /// <remarks>It is important for this service to know when users viewed content for review validation
        /// efforts, to determine if the content has been inspected since it was changed.</remarks>
        /// <param name="resourceId">ID of the resource</param>
        /// <param name="caseId">uuid of the case</param>
        /// <param name="userId">userId for context</param>
        public void LogActivity(int resourceId, string caseId, Guid userId)
        {
            // Read-then-write: an existing record has only its updated timestamp changed, so the
            // first-view record is kept.
            var activityRecord = ContentViewerRepo.GetViewerActivity(resourceId, caseId, userId);

            if (activityRecord is null)
            {
                ContentViewerRepo.AddViewerActivity(resourceId, caseId, userId);
            }
            else
            {
                ContentViewerRepo.UpdateViewerActivityUpdatedDate(resourceId, caseId, userId);
            }
        }
    }
}
