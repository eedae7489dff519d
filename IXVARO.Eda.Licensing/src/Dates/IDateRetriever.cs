/*
 * Try-pattern date source; the bool reports whether a date was obtained.
 */
using System;

namespace IXVARO.Eda.Licensing.Dates
{
    internal interface IDateRetriever
    {
        bool TryGetDate(out DateTime date);
    }
}
