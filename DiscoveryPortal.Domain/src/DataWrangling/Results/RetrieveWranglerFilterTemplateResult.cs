/*
 * Result of loading a filter template: the file types to exclude and an optional start and end
 * date, added to the shared success, error and warning fields.
 */
using System;
using System.Collections.Generic;

namespace DiscoveryPortal.Domain.DataWrangling.Results
{
    public sealed record RetrieveWranglerFilterTemplateResult(bool Success,
                                                      string Errors,
                                                      IEnumerable<string> Warnings,
                                                      IList<string> FiletypesToExclude,
                                                      DateTime? StartDate,
                                                      DateTime? EndDate)
        : BaseResult(Success, Errors, Warnings);
}
