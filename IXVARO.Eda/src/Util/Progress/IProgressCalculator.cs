/*
 * Derives items per hour, remaining time and percentage from processed and total item counts and
 * elapsed time.
 */
using System;

namespace IXVARO.Eda.Util.Progress
{
    public interface IProgressCalculator
    {
        int GetItemsPerHour(int totalItems, TimeSpan totalTime);
        TimeSpan GetTimeRemaining(int processedItems, int totalItems, TimeSpan totalTime);
        int GetProgressPercentage(int processedItems, int totalItems);
    }
}
