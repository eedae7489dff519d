/*
 * Result of validating PST files: it keeps three separate lists for corrupt, in-use and valid
 * PSTs, alongside the shared success, error and warning fields.
 */
using System.Collections.Generic;

namespace DiscoveryPortal.Domain.DataWrangling.Results
{
    public sealed record WranglerPstsValidationResult(bool Success,
                                                      string Errors,
                                                      IEnumerable<string> Warnings,
                                                      IEnumerable<string> CorruptPstList,
                                                      IEnumerable<string> InUsePstList,
                                                      IEnumerable<string> ValidPstList)
        : BaseResult(Success, Errors, Warnings);
}
