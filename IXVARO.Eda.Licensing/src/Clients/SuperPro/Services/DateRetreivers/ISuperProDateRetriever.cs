/*
 * Try-pattern read of a date from a SuperproKey; the bool reports success.
 */
using System;

namespace IXVARO.Eda.Licensing.Clients.SuperPro.Services.DateRetreivers
{
    internal interface ISuperProDateRetriever
    {
        bool TryGetDate(SuperproKey key, out DateTime date);
    }
}
