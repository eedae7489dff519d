/*
 * Abstract record with the success flag, error text and warnings that every derived result shares.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Domain.DataWrangling.Results
{
    public abstract record BaseResult(bool Success,
                                      string Errors,
                                      IEnumerable<string> Warnings);
}
