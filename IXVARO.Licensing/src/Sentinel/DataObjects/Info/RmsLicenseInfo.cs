/*
 * Adds license-specific values to the fields parsed by RmsCommonInfoBase. The XML constructor
 * fills everything at once, while the parameterless one leaves every property at its default.
 */
using System;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    public sealed class RmsLicenseInfo : RmsCommonInfoBase
    {
        public RmsLicenseInfo()
            : base() { }

        public RmsLicenseInfo(XDocument document)
            : base()
        {
            SetProperties(document);
        }

        public long DeferredRevocationTime { get; set; }
        public string LicenseHash { get; set; }
        public int LicensePrecedence { get; set; }
        public bool LicenseState { get; set; }
        public string LicenseStorage { get; set; }
        public string LicenseVendorInfo { get; set; }

        protected override void SetProperties(XDocument document)
        {
            // Base parsing runs first, so the common fields are set before these.
            base.SetProperties(document);

            this.LicenseVendorInfo = GetPropertyValue(document, "licenseVendorInfo");
            this.LicenseHash = GetPropertyValue(document, "licenseHash");
            this.LicenseStorage = GetPropertyValue(document, "licenseStorage");
            // Only the exact text "1" counts as true. Values such as "0", "true" or a missing
            // element give false.
            this.LicenseState = GetPropertyValue(document, "licenseState") == "1";
            // A missing element reads as an empty string, which Convert.ToInt32 and
            // Convert.ToInt64 reject with FormatException, so both elements must be present.
            this.LicensePrecedence = Convert.ToInt32(GetPropertyValue(document, "licensePrecedence"));
            this.DeferredRevocationTime = Convert.ToInt64(GetPropertyValue(document, "deferredRevocationTime"));
        }
    }
}
