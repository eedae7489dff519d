/*
 * Result of saving a data file: its name and size in a long, added to the shared success, error
 * and warning fields.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Domain.DataWrangling.Results
{
    public sealed record SaveWranglerDataFileResult(bool Success,
                                                    string Errors,
                                                    IEnumerable<string> Warnings,
                                                    string FileName,
                                                    long FileSize)
        : BaseResult(Success, Errors, Warnings);
}
