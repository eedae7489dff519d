/*
 * Estimates the remaining time of a batch from the average time per completed item and turns it
 * into a readable phrase. GenerateTimeRemaining returns TimeSpan.MaxValue until enough items are
 * done, and TimeRemainingString shows that value as "Calculating ...".
 */
namespace DiscoveryPortal.Infrastructure.Util
{
  using System;

  public static class TimeRemainingCalculator
  {
    public static TimeSpan GenerateTimeRemaining(int totalCount, int completedCount, TimeSpan elapsedTime)
    {
      // Reporting starts after a tenth of the total, capped at 100 items. For example, 500 total
      // needs 50 done and 5000 needs 100.
      int countToStartReporting = Math.Min(100, totalCount / 10);
      if(completedCount < countToStartReporting)
      {
        return TimeSpan.MaxValue;
      }

      // For example, 60 s elapsed with 20 of 100 done gives 3 s per item, so 80 left gives 240 s.
      long averagePerAttachmentTicks = completedCount == 0 ? 0 : elapsedTime.Ticks / completedCount;
      TimeSpan remaining = new TimeSpan(averagePerAttachmentTicks * (totalCount - completedCount));
      if(remaining.TotalSeconds > 5)
      {
        // Estimates over 5 s are raised one second at a time until the whole seconds end in 0 or
        // 5. For example, 243.4 s becomes 245.4 s.
        int remainder = (int)remaining.TotalSeconds % 10;
        while(remainder != 0 && remainder != 5)
        {
          remaining = remaining.Add(new TimeSpan(0, 0, 1));
          remainder = (int)remaining.TotalSeconds % 10;
        }
      }

      return remaining;
    }

    public static string TimeRemainingString(this TimeSpan timeRemaining)
    {
      string strRemaining = "Calculating ...";
      if(timeRemaining == TimeSpan.MaxValue)
      {
        return strRemaining;
      }

      if(timeRemaining.Hours >= 2)
      {
        strRemaining = $"Over {timeRemaining.Hours} hours";
      }
      else if(timeRemaining.Hours == 1)
      {
        strRemaining =
          timeRemaining.Minutes == 0 ? "About 1 hour" :
          timeRemaining.Minutes == 1 ? $"About 1 hour and 1 minute" :
          $"About 1 hour and {timeRemaining.Minutes} minutes";
      }
      else if(timeRemaining.Minutes > 1)
      {
        strRemaining = $"About {timeRemaining.Minutes} minutes";
      }
      else if(timeRemaining.Minutes == 1)
      {
        strRemaining =
          timeRemaining.Seconds == 0 ? "About 1 minute" :
          $"About 1 minute and {timeRemaining.Seconds} seconds";
      }
      else
      {
        strRemaining =
          timeRemaining.Seconds > 1 ? $"About {timeRemaining.Seconds} seconds" :
          "About 1 second";
      }

      return strRemaining;
    }
  }
}
