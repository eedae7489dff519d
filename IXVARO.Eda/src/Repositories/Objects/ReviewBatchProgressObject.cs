/*
 * Collects a review batch's name, ID, state and review type with its progress figures: primary yes
 * and no counts, skipped and total items, and total duration.
 */
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Repositories.Objects
{
    internal class ReviewBatchProgressObject
    {
        public string ReviewBatchName { get; set; }

        public int PrimaryNo { get; set; }

        public int PrimaryYes { get; set; }

        public int ReviewBatchId { get; set; }

        public ReviewBatchState ReviewBatchState { get; set; }

        public ReviewTypes ReviewType { get; set; }

        public int Skipped { get; set; }

        public long TotalDuration { get; set; }

        public int TotalItems { get; set; }
    }
}
