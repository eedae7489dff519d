/*
 * Lazily decodes each non-blank license file entry into LicenseStringInformation through the
 * injected decode client. Blank and whitespace-only entries are skipped, and decoding runs only as
 * the caller enumerates, so any error appears at that point.
 */
using System.Collections.Generic;
using System.Linq;
using IXVARO.Licensing.Sentinel.Rms;

namespace IXVARO.Licensing.Services.Deactivation
{
	internal class LicenseStringInformationRetriever : ILicenseStringInformationRetriever
	{
		private readonly IRmsDecodeClient RmsDecode;

		public LicenseStringInformationRetriever(IRmsDecodeClient rmsDecode)
		{
			RmsDecode = rmsDecode;
		}

		public IEnumerable<LicenseStringInformation> RetrieveLicenseStringInformation(IEnumerable<string> licenseFileContents)
		{
			foreach(var licString in licenseFileContents.Where(s => !string.IsNullOrWhiteSpace(s))) {
				var licenseInfo = RmsDecode.DecodeLicense(licString);

				yield return new LicenseStringInformation(licString, licenseInfo);
			}
		}
	}
}
