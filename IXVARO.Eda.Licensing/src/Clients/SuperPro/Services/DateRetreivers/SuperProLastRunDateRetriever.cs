/*
 * Reads the last-run date and time cells of a SuperPro key and turns them into a DateTime counted
 * from DateUtil.Vb6MinDateTime. It returns false if either cell read fails.
 */
using System;
using IXVARO.Eda.Licensing.Dates;

namespace IXVARO.Eda.Licensing.Clients.SuperPro.Services.DateRetreivers;

internal class SuperProLastRunDateRetriever : ISuperProLastRunDateRetriever
{
    private const int MinDateValue = 39356;

    public bool TryGetDate(SuperproKey key, out DateTime date)
    {
        date = DateTime.MinValue;
        if (!key.GetCellValue(Ixvaro5CellAddress.LastRunDate, out int lastRunDateValue)
            || !key.GetCellValue(Ixvaro5CellAddress.LastRunTime, out int lastRunTimeValue))
        {
            return false;
        }

        // A stored day count below the floor is raised to the floor.
        if (lastRunDateValue < MinDateValue)
        {
            lastRunDateValue = MinDateValue;
        }

        var dbDate = DateUtil.Vb6MinDateTime;
        dbDate = dbDate.AddDays(lastRunDateValue);
        // Each unit of the time cell is 5 seconds, so 720 adds one hour.
        date = dbDate.AddSeconds(lastRunTimeValue * 5);

        return true;
    }
}
