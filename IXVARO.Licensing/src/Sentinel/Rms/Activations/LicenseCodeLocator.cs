/*
 * Splits text on '*' and puts '*' back in front of each nonempty piece, trimmed; for example "*AB
 * *CD" gives "*AB" and "*CD".
 */
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Licensing.Sentinel.Rms.Activations;

internal class LicenseCodeLocator : ILicenseCodeLocator
{
    private const string LicenseCodeDelimiter = "*";

    public IEnumerable<string> GetLicenseCodes(string contents)
    {
        return contents.Split(LicenseCodeDelimiter.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries).Select(s => (LicenseCodeDelimiter + s).Trim());
    }
}
