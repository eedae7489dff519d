/*
 * Recomputes a review batch's state from its tagging progress and, when the batch state really
 * changes, recomputes the state of the review that owns it. UpdateStateByBatchId is the only
 * public entry: it first updates the batch, and only if that write touched a row does it go on to
 * the review. A batch counts as done when its yes and no tags together equal its item count. A
 * batch that was Completed but no longer is goes back to Assigned when users are linked to it,
 * otherwise to Available. The jobs model and parameterized jobs repository are built lazily on
 * first access from the case repository factory.
 */
using System;
using System.Linq;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Models.Jobs;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Repositories.Review;

namespace IXVARO.Eda.Models.ReviewProjects.Batches
{
    internal class ReviewStatusUpdater : IReviewStatusUpdater
    {
        private readonly IJobManager _jobManager;

        private readonly IReviewBatchRepository _reviewBatchRepository;
        private readonly IReviewBatchUserRepository _reviewBatchUserRepository;
        private readonly IReviewsRepository _reviewsRepository;
        private IJobsModel _jobsModel;

        private IParameterizedJobsRepository _parameterizedJobsRepository;

        public ReviewStatusUpdater(IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
            IJobManagerFactory jobManagerFactory)
        {
            // All three repositories come from the same case repository factory, so they work
            // against the same case.
            _reviewBatchRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchRepository>();
            _reviewsRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewsRepository>();
            _reviewBatchUserRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchUserRepository>();
            _jobManager = jobManagerFactory.CreateJobManager(edaCaseRepositoryFactory);
            EdaCaseRepositoryFactory = edaCaseRepositoryFactory;
        }

        private IEdaCaseRepositoryFactory EdaCaseRepositoryFactory { get; set; }

        private IJobsModel JobsModel
        {
            get
            {
                if (_jobsModel == null)
                {
                    // Read from the factory's case on first use and then cached for the object's
                    // lifetime.
                    _jobsModel = EdaCaseRepositoryFactory.EdaCase.JobsModel;
                }
                return _jobsModel;
            }
        }

        public IParameterizedJobsRepository ParameterizedJobsRepository
        {
            get
            {
                if (_parameterizedJobsRepository == null)
                {
                    // Built on first read from the job manager and jobs model; a value assigned
                    // through the setter takes the place of this default.
                    _parameterizedJobsRepository = new ParameterizedJobsRepository(_jobManager, JobsModel);
                }
                return _parameterizedJobsRepository;
            }
            set { _parameterizedJobsRepository = value; }
        }

        public string EdaWebLocation { get; set; }

        public int UpdateStateByBatchId(int reviewBatchId)
        {
            // The review state is recomputed only when the batch state write reported at least one
            // changed row.
            if (UpdateReviewBatchState(reviewBatchId))
            {
                return UpdateReviewState(reviewBatchId);
            }

            return -1;
        }

        private bool BatchCompleted(ReviewBatchProgressObject batchProgress)
        {
            // Skipped items are not counted, so a batch of 10 with 6 yes, 3 no and 1 skipped is
            // not complete (9 != 10).
            int totalReviewedDocuments = batchProgress.PrimaryYes + batchProgress.PrimaryNo;
            return batchProgress.TotalItems == totalReviewedDocuments;
        }

        private IXVARO.Eda.Review.ReviewBatchState GetBatchState(int reviewBatchId)
        {
            // Any linked user makes the batch Assigned; with none it is Available.
            return _reviewBatchUserRepository.GetUserIdsForBatch(reviewBatchId).Any()
                ? IXVARO.Eda.Review.ReviewBatchState.Assigned
                : IXVARO.Eda.Review.ReviewBatchState.Available;
        }

        private bool IsReviewCompleted(AdminReviewInfoObject reviewInfo)
        {
            return reviewInfo.DocumentsReviewed == reviewInfo.DocumentCount;
        }

        private bool UpdateReviewBatchState(int reviewBatchId)
        {
            ReviewBatchProgressObject batchProgress = _reviewBatchRepository.GetBatchProgress(reviewBatchId);
            if (BatchCompleted(batchProgress))
            {
                // Completion is written whenever the counts match, even if the batch is already
                // marked Completed; the result is true when the repository reports more than zero
                // affected rows.
                return _reviewBatchRepository.SetBatchState(reviewBatchId,
                    IXVARO.Eda.Review.ReviewBatchState.Completed) > 0;
            }

            // Incomplete batches change state only if they are still marked Completed, for example
            // after tags were removed; otherwise nothing is written and false is returned.
            return batchProgress.ReviewBatchState.Equals(IXVARO.Eda.Review.ReviewBatchState.Completed) &&
                   _reviewBatchRepository.SetBatchState(reviewBatchId, GetBatchState(reviewBatchId)) > 0;
        }

        private int UpdateReviewState(int reviewBatchId)
        {
            var reviewInfo = _reviewsRepository.GetReviewInfoFromBatchId(reviewBatchId);
            // The review is Complete when its reviewed count equals its document count, otherwise
            // InProgress.
            _reviewsRepository.SetReviewState(reviewInfo.ReviewId,
                IsReviewCompleted(reviewInfo)
                    ? IXVARO.Eda.Review.ReviewStates.Complete
                    : IXVARO.Eda.Review.ReviewStates.InProgress);
            return -1;
        }
    }
}
