/*
 * Pairs a raw license string with its parsed RmsLicenseStringInfo and exposes values read from it:
 * feature name and version, expiry, the standalone flag, and a summary line built from the license
 * model.
 */
using System;
using IXVARO.Licensing.Sentinel.DataObjects.Info;
using IXVARO.Licensing.Sentinel.Rms;

namespace IXVARO.Licensing.Services.Deactivation
{
	/// <summary>
	/// Simply encapsulates a license string.
	/// </summary>
	internal class LicenseStringInformation
	{
		/// <summary>
		/// LicStruct stays null here and has no setter, so the properties that read it need the
		/// two-argument constructor.
		/// </summary>
		public LicenseStringInformation()
		{
			// Nothing to do.
		}

		public LicenseStringInformation(string licString, RmsLicenseStringInfo licenseInfo)
		{
			LicString = licString;
			LicStruct = licenseInfo;
			// Aid starts as the parsed activation id but has its own setter, so it can later
			// differ from LicStruct.
			Aid = LicStruct.ActivationId;
		}

		public string Aid { get; set; }
		public DateTime ExpirationDate => LicStruct.DeathTime;
		public string FeatureName => LicStruct.FeatureName;
		public string FeatureVersion => LicStruct.Version;
		public bool IsStandAlone => LicStruct.IsStandalone;

		//stuff to show through detailed column
		public string LicenseModelSummary
		{
			get
			{
				var summary = string.Empty;

				if(LicStruct.IsStandalone) {
					summary += "Standalone";
				}
				else {
					// The first branch always writes text, so every later part is joined with ",
					// "; a count of 5 gives "Network, 5 users", and SentinelLicenseCountMax shows
					// as unlimited.
					summary += "Network, " +
					           ((LicStruct.NumLicenses == RmsCore.SentinelLicenseCountMax)
						           ? "unlimited"
						           : LicStruct.NumLicenses.ToString()) +
					           " users";
				}

				if(LicStruct.LicenseType == RmsCore.TrialLicenseType) {
					summary += (summary.Length > 0 ? ", " : "") + "Trial";
					// Int64.MaxValue days shows as unlimited; a standalone 30-day trial reads
					// "Standalone, Trial, 30 days".
					if(LicStruct.TrialDays > 0) {
						summary +=
							(summary.Length > 0 ? ", " : "") +
							(LicStruct.TrialDays == Int64.MaxValue ? "unlimited" : LicStruct.TrialDays.ToString()) +
							" days";
					}

					// Seconds become whole hours by integer division, so 5400 seconds shows "1
					// hours".
					if(LicStruct.TrialSeconds > 0) {
						summary +=
							(summary.Length > 0 ? ", " : "") +
							(LicStruct.TrialSeconds == Int64.MaxValue
								? "unlimited"
								: (LicStruct.TrialSeconds / 3600).ToString()) + " hours";
					}
				}

				if(LicStruct.IsCommuter) {
					summary += (summary.Length > 0 ? ", " : "") + "Commuter";
				}

				// Dates strictly between the DateTime extremes show as "Expires" plus the short
				// date in the current culture; MinValue adds no expiry part.
				if(LicStruct.DeathTime > DateTime.MinValue && LicStruct.DeathTime < DateTime.MaxValue) {
					summary += (summary.Length > 0 ? ", " : "") + "Expires " + LicStruct.DeathTime.ToShortDateString();
				}

				// MaxValue marks a perpetual license; this text keeps a trailing space.
				if(LicStruct.DeathTime == DateTime.MaxValue) {
					summary += (summary.Length > 0 ? ", " : "") + "Perpetual ";
				}

				return summary;
			}
		}

		public string LicString { get; set; }
		internal RmsLicenseStringInfo LicStruct { get; }
	}
}
