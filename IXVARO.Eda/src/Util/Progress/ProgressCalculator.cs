/*
 * Stateless calculations of throughput, estimated time remaining and percent complete from item
 * counts and elapsed time.
 */
using System;

namespace IXVARO.Eda.Util.Progress {
    /// <summary>
    /// Single class for all Eda progress calculations
    /// </summary>
    public class ProgressCalculator : IProgressCalculator {
        public Int32 GetItemsPerHour(Int32 totalItems, TimeSpan totalTime) {
            if (totalTime == TimeSpan.Zero)
                return 0;

            // For example, 120 items in 30 minutes is 120 / 0.5 = 240 items per hour.
            return (Int32)Math.Round(totalItems / totalTime.TotalHours);
		}

        public TimeSpan GetTimeRemaining(Int32 processedItems, Int32 totalItems, TimeSpan totalTime) {
            Int32 remainingItems = totalItems - processedItems;
            if (processedItems == 0)
                return TimeSpan.Zero;

            // The average time per processed item times the items left. 10 items done in 5 minutes
            // out of 40 gives 30 s × 30 = 15 minutes.
            return TimeSpan.FromMilliseconds((totalTime.TotalMilliseconds / processedItems) * remainingItems);
        }

        public int GetProgressPercentage(Int32 processedItems, Int32 totalItems) {
            if (processedItems == 0)
                return 0;

            if (totalItems == 0)
                return 100;

            var percentage = ((Double)processedItems / totalItems) * 100D;

            // Math.Round rounds halves to even, so 1 of 8 (12.5) gives 12 and 1 of 3 gives 33.
            return (Int32)Math.Round(percentage);
        }
    }
}
