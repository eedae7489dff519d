/*
 * Turns the subscription-expiration cell of a SuperPro key into a date that many days after
 * DateUtil.Vb6MinDateTime.
 */
using System;
using IXVARO.Eda.Licensing.Dates;

namespace IXVARO.Eda.Licensing.Clients.SuperPro.Services.DateRetreivers;

internal class SuperProSubscriptionDateRetriver : ISuperProSubscriptionDateRetriever
{
    public bool TryGetDate(SuperproKey key, out DateTime date)
    {
        date = DateTime.MinValue;
        key.GetCellValue(Ixvaro5CellAddress.SubscriptionExpiration, out int infiniteSubscription);
        // Zero or negative gives false and leaves date at DateTime.MinValue. A value of 30 gives
        // the base date plus 30 days.
        if (infiniteSubscription <= 0)
        {
            return false;
        }

        date = DateUtil.Vb6MinDateTime.AddDays(infiniteSubscription);

        return true;
    }
}
