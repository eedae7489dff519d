/*
 * Contract that extracts license code strings from a block of text contents.
 */
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Rms.Activations
{
    internal interface ILicenseCodeLocator
    {
        IEnumerable<string> GetLicenseCodes(string contents);
    }
}
