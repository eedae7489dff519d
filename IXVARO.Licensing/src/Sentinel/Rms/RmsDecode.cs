/*
 * Parses a license string with the licgen parser, turns the result into XML for
 * RmsLicenseStringInfo, then sets the activation id from the text after the "##AID=" marker.
 */
using com.fenrotia.licgen.parser;
using VELMELIA.Logging;
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms
{
	internal class RmsDecode : IRmsDecode
	{
		public RmsLicenseStringInfo ParseLicenseString(string licenseString)
		{
			try {
				var licenseInfo =
					new RmsLicenseStringInfo(
						RmsHelper.ToXDocument(new LicgenContext().parse(licenseString)));

				// get the "activation id" from the license.
				const string AID_TOKEN = "##AID=";
				// Ordinal search, so the marker must match case exactly.
				int index = licenseString.IndexOf(AID_TOKEN, System.StringComparison.Ordinal);
				if (index != -1) {
					// Everything after the marker, trimmed, becomes the id; "…##AID= abc " gives
					// "abc".
					licenseInfo.ActivationId = licenseString.Substring(index + AID_TOKEN.Length).Trim();
				}

				return licenseInfo;
			}
			catch(LicgenException e) {
				Log.Error($"Error when calling {nameof(RmsDecode)}.{nameof(ParseLicenseString)}(). Exception: {e.ToLogMessage()}");
				// Parser failures are logged and returned as null; other exception types
				// propagate.
				return null!;
			}
		}
	}
}
