/*
 * Describes one review batch: document counts, primary tag tallies, rate, remaining time, pause
 * and batch state, and a user id. Internal setters mean values are filled in only from within this
 * assembly.
 */
using System;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    public class BatchDetail
    {
        public int DocsPerHour { get; internal set; }
        
        public string Name { get; internal set; }
        
        public int NotReviewedDocuments { get; internal set; }

        public int PrimaryNo { get; internal set; }
        
        public int PrimaryTagId { get; internal set; }
        
        public string PrimaryTagName { get; internal set; }
        
        public int PrimaryYes { get; internal set; }
        
        public int ReviewBatchId { get; internal set; }
        
        public bool IsBatchPaused { get; internal set; }
        
        public int ReviewedDocuments { get; internal set; }
        
        public int SkippedDocuments { get; internal set; }
        
        public int TotalDocuments { get; internal set; }
        
        /// <summary>
        /// Stored as given; nothing here derives it from DocsPerHour or NotReviewedDocuments.
        /// </summary>
        public TimeSpan TimeRemaining { get; internal set; }
        
        public ReviewBatchState ReviewBatchState { get; internal set; }

        public Guid ReviewUserId { get; internal set; }
    }


}
