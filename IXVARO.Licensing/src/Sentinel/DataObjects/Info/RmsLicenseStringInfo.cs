using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    /// <summary>
    /// One license string. It reads from the first "feature" element under "license". Unlike the
    /// common base, most counts here are longs, where "no limit" becomes long.MaxValue.
    /// </summary>
    public sealed class RmsLicenseStringInfo : RmsInfoBase
    {
        public RmsLicenseStringInfo()
            : base("license", "feature") { }

        public RmsLicenseStringInfo(XDocument document)
            : base("license", "feature")
        {
            SetProperties(document);
        }

        public DateTime ActivationBirthTime { get; set; }

        public DateTime ActivationExpiryTime { get; set; }

        public string ActivationId { get; set; }

        /// <summary>
        /// Unique label of the license in the SMD.
        /// </summary>
        public string Aid { get; set; }

        /// <summary>
        /// Date and time when license first got activated.
        /// </summary>
        public DateTime BirthTime { get; set; }

        public bool CheckTimeTamper { get; set; }

        /// <summary>
        /// Holds selectors in planning for sub-activation.
        /// </summary>
        public IReadOnlyCollection<string> ClientLockInfo { get; set; }

        /// <summary>
        /// Indicates a value for cloud usage. 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool CloudUsageFlag { get; set; }

        public int CodeType { get; set; }

        /// <summary>
        /// Specifies the maximum number of checkout days allowed.
        /// </summary>
        public long CommuterMaxCheckoutDays { get; set; }

        /// <summary>
        /// Date and time when the license expires.
        /// </summary>
        public DateTime DeathTime { get; set; }

        /// <summary>
        /// Specifies the order source number.
        /// </summary>
        public string Eid { get; set; }

        /// <summary>
        /// Name of the feature used by the license generating tools.
        /// </summary>
        public string FeatureName { get; set; }

        /// <summary>
        /// Unique ID of the feature.
        /// </summary>
        public int Fid { get; set; }

        /// <summary>
        /// Indicates the number of GRACE PERIOD calendar days to allow when an activation is unable to reach the 
        /// Activation Server when a connection is required and no PRIMARY LOCKING is defined
        /// </summary>
        public int GracePeriodCalendarDays { get; set; }

        /// <summary>
        /// Indicates the number of hours to allow when an activation is unable to reach the Activation Server 
        /// when a connection is required and no PRIMARY LOCKING is defined for the license
        /// </summary>
        public int GracePeriodElapsedHours { get; set; }

        /// <summary>
        /// Indicates a value for Allow Activation GRACE PERIOD. 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool GracePeriodFlag { get; set; }

        /// <summary>
        /// Specifies how to handle the activations when the license is no longer available after it was checked out.
        /// </summary>
        public int HoldingCriteria { get; set; }

        /// <summary>
        /// Specifies the hold time, in seconds, allowed for this feature.
        /// </summary>
        public string HoldTime { get; set; }

        /// <summary>
        /// Specifies a value for LICENSE STACKING (IS ADDITIVE). 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool IsAdditive { get; set; }

        /// <summary>
        /// Specifies a value for ALLOW COMMUTER LICENSES. 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool IsCommuter { get; set; }

        /// <summary>
        /// Indicates a value for Make License Redundant. 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool IsRedundant { get; set; }

        /// <summary>
        /// True: Can Run Stand-Alone
        /// </summary>
        public bool IsStandalone { get; set; }

        /// <summary>
        /// Specifies lifetime, in seconds, of a pool key.
        /// </summary>
        public long KeyLifetime { get; set; }

        /// <summary>
        /// Indicates the date and time stamp when the license was generated.
        /// </summary>
        public string LicenseGenerationTime { get; set; }

        public int LicenseOutputFormat { get; set; }

        /// <summary>
        /// Indicates whether the license originated from Vendor Portal (VECD) or a file.
        /// </summary>
        public bool LicenseSource { get; set; }

        /// <summary>
        /// Specifies the license model: 1: Shortterm. 2: Node-Locked. 3: Subscription. 4: Other.
        /// </summary>
        public int LicenseType { get; set; }

        /// <summary>
        /// Specifies the encrypted hexadecimal vendor license request string, generated by the CreateLicense utility.
        /// </summary>
        public string LicenseVendorInfo { get; set; }

        /// <summary>
        /// Specifies the license version number determined during the license generation process.
        /// </summary>
        public int LicenseVersion { get; set; }

        /// <summary>
        /// Indicates a value for “Enable minimum activations required for CLIENT locking”. 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool LocalRequestLockCriteriaFlag { get; set; }

        /// <summary>
        /// Indicates a value for Consume additional activation, if minimum activations required is not met. 
        /// 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public int LocalRequestLockCriteriaFloat { get; set; }

        /// <summary>
        /// Specifies the minimum number of activations required for client locking.
        /// </summary>
        public int LocalRequestLockCriteriaMinNum { get; set; }

        /// <summary>
        /// Indicates a value for “Enable minimum activations required for CLIENT locking”. 
        /// 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public int LocalRequestLockCriteriaRequired { get; set; }

        /// <summary>
        /// Indicates a value for log encryption. Valid values are: 
        /// 0 (zero): Disabled. 1: Simple. 2: Standard. 3: Intermediate. 4: High.
        /// </summary>
        public int LogEncryptLevel { get; set; }

        /// <summary>
        /// If MajorityRule =1, an activation will be granted if there are two license stings with equal license time/remaining grace period. 
        /// If =0, an activation will be denied if there are two license stings with equal license time/remaining grace period.
        /// But the License Server will select a newer license string, if there are three license strings with identical license time/remaining grace period.
        /// </summary>
        public bool MajorityRule { get; set; }

        /// <summary>
        /// Specifies the number of licenses for this feature.
        /// </summary>
        public long NumLicenses { get; set; }

        /// <summary>
        /// Specifies the product ID to which the feature belongs.
        /// </summary>
        public int Pid { get; set; }

        /// <summary>
        /// Specifies the vendor re-created using ID and Password matching.
        /// </summary>
        public string PlainVendorInfo { get; set; }

        /// <summary>
        /// Specifies the primary locking/server locking information for this license.
        /// </summary>
        public ServerLockingInfo PrimaryLockInfo { get; set; }

        /// <summary>
        /// Specifies the secondary locking/server locking information for this license.
        /// </summary>
        public ServerLockingInfo SecondaryLockInfo { get; set; }

        /// <summary>
        /// Specifies how any combination of SESSION, CLIENT, or USER sharing criteria are used to control licensing on the machines.
        /// </summary>
        public int SharingCriteria { get; set; }

        /// <summary>
        /// Specifies the limit to the number of licenses the Activation Server satisfies via stealing or borrowing.
        /// </summary>
        public long SharingLimit { get; set; }

        /// <summary>
        /// Specifies a maximum number of licenses that the Activation Server can issue at any point in time, independent of other factors.
        /// </summary>
        public long SoftNumLicenses { get; set; }

        /// <summary>
        /// Space delimited list of the subnets.
        /// </summary>
        public string SubNetInfo { get; set; }

        /// <summary>
        /// Specifies the number of days to start the trial period. This value, if > 0 (zero), shows the total overall trial period.
        /// </summary>
        public long TrialDays { get; set; }

        /// <summary>
        /// Specifies the overall usage period of a trial license in terms of elapsed time (DAYS:HOURS:SECONDS)
        /// </summary>
        public long TrialSeconds { get; set; }

        /// <summary>
        /// Specifies the encrypted hexadecimal vendor license request string, generated by the CreateLicense utility.
        /// </summary>
        public string VendorInfo { get; set; }

        /// <summary>
        /// Specifies the version number of the provided feature. If there is no version defined, then the default version is 1.0.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Indicates a value for License Protection. 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool VmDetection { get; set; }

        protected override void SetProperties(XDocument document)
        {
            base.SetProperties(document);
            this.FeatureName = GetPropertyValue(document, "featureName");
            this.Version = GetPropertyValue(document, "featureVersion");
            this.LicenseType = Convert.ToInt32(GetPropertyValue(document, "licType"));
            // Read through GetLongValue, so "no limit" gives long.MaxValue and any other
            // non-numeric text gives 0.
            this.NumLicenses = GetLongValue(document, "numLicenses");
            this.SharingCriteria = Convert.ToInt32(GetPropertyValue(document, "sharingCrit"));
            this.HoldingCriteria = Convert.ToInt32(GetPropertyValue(document, "holdingCrit"));
            this.HoldTime = GetNumberAsString(document, "holdTime");
            this.VendorInfo = GetPropertyValue(document, "vendorInfo");
            this.KeyLifetime = Convert.ToInt64(GetPropertyValue(document, "keyLifeTime"));
            this.SharingLimit = GetLongValue(document, "sharingLimit");
            this.SoftNumLicenses = GetLongValue(document, "softNumLicenses");

            this.CheckTimeTamper = GetPropertyValue(document, "checkTimeTamper") == "1";
            this.IsAdditive = GetPropertyValue(document, "isAdditive") == "1";
            this.IsRedundant = GetPropertyValue(document, "isRedundant") == "1";
            // Here IsStandalone is a flag: true only for the exact text "1".
            this.IsStandalone = GetPropertyValue(document, "isStandalone") == "1";
            this.MajorityRule = GetPropertyValue(document, "majorityRule") == "1";
            this.LogEncryptLevel = Convert.ToInt32(GetPropertyValue(document, "logEncryptLevel"));

            this.IsCommuter = GetPropertyValue(document, "isCommuter") == "1";
            this.CommuterMaxCheckoutDays = GetLongValue(document, "commuterMaxCheckoutDays");
            this.GracePeriodFlag = GetPropertyValue(document, "gracePeriodFlag") == "1";
            this.GracePeriodCalendarDays = Convert.ToInt32(GetPropertyValue(document, "gracePeriodCalendarDays"));
            this.GracePeriodElapsedHours = Convert.ToInt32(GetPropertyValue(document, "gracePeriodElapsedHours"));
            this.LocalRequestLockCriteriaFlag = GetPropertyValue(document, "localRequestLockCritFlag") == "1";
            this.LocalRequestLockCriteriaRequired = Convert.ToInt32(GetPropertyValue(document, "localRequestLockCritRequired"));
            this.LocalRequestLockCriteriaFloat = Convert.ToInt32(GetPropertyValue(document, "localRequestLockCritFloat"));
            this.LicenseVersion = Convert.ToInt32(GetPropertyValue(document, "licenseVersion"));
            this.PlainVendorInfo = GetPropertyValue(document, "plainVendorInfo");
            this.VmDetection = GetPropertyValue(document, "vmDetection") == "1";
            this.BirthTime = GetDateTimePropertyValue(document, "birthTime");
            this.DeathTime = GetDateTimePropertyValue(document, "deathTime");
            this.Eid = GetPropertyValue(document, "eid");
            this.Pid = Convert.ToInt32(GetPropertyValue(document, "pid"));
            this.Fid = Convert.ToInt32(GetPropertyValue(document, "fid"));
            this.Aid = GetPropertyValue(document, "aid");
            this.CloudUsageFlag = GetPropertyValue(document, "cloudUsageFlag") == "1";
            this.LicenseSource = GetPropertyValue(document, "licSource") == "1";
            // Stored as DateTime, not as text as in the common base, so a value too large for a
            // date throws here.
            this.ActivationBirthTime = GetDateTimePropertyValue(document, "activationBirthTime");
            this.ActivationExpiryTime = GetDateTimePropertyValue(document, "activationExpiryTime");
            this.TrialDays = GetLongValue(document, "trialDays");
            this.TrialSeconds = GetLongValue(document, "trialSeconds");
            // Read from "clientLockingInfo", unlike the element name the common base uses. An
            // empty element gives an empty collection.
            this.ClientLockInfo = GetPropertyValue(document, "clientLockingInfo").Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            this.LocalRequestLockCriteriaMinNum = Convert.ToInt32(GetPropertyValue(document, "localRequestLockcritMinNum"));
            this.LicenseVendorInfo = GetPropertyValue(document, "licenseVendorInfo");
            this.CodeType = Convert.ToInt32(GetPropertyValue(document, "codeType"));
            this.LicenseGenerationTime = GetPropertyValue(document, "licenseGenerationTime");
            this.LicenseOutputFormat = Convert.ToInt32(GetPropertyValue(document, "licenseOutputFormat"));
            this.SubNetInfo = GetPropertyValue(document, "subNetInfo");
            // Only the first sub node's server locking element is used. If it is absent, both lock
            // infos stay null.
            var lockingInfo = document.Descendants(RootNodeName).Descendants(SubNodeName).Select(node => node.XPathSelectElement("serverLockingInfo")).FirstOrDefault();
            if (lockingInfo == null)
            {
                this.PrimaryLockInfo = null;
                this.SecondaryLockInfo = null;
            }
            else
            {
                this.PrimaryLockInfo = GetServerLockingInfo(lockingInfo, "lockInfoPrimary");
                this.SecondaryLockInfo = GetServerLockingInfo(lockingInfo, "lockInfoSecondry");
            }
        }

        /// <summary>
        /// Returns null when the named element is absent or has no child elements. Otherwise "node"
        /// with both "lockingCrit" and "lockInfo" must exist, or a NullReferenceException is
        /// thrown.
        /// </summary>
        private ServerLockingInfo GetServerLockingInfo(XElement serverLockingInfoElement, string lockingInfoName)
        {
            var lockingInfoElement = serverLockingInfoElement.XPathSelectElement(lockingInfoName);
            if (lockingInfoElement == null || !lockingInfoElement.HasElements) return null;

            var lockNodeElement = lockingInfoElement.XPathSelectElement("node");
            var lockingCriteria = lockNodeElement.XPathSelectElement("lockingCrit").Value;
            var lockInfo = lockNodeElement.XPathSelectElement("lockInfo").Value;
            return new ServerLockingInfo(lockingCriteria, lockInfo);
        }
    }

    /// <summary>
    /// Immutable pair of locking criteria and lock info, both kept as raw text.
    /// </summary>
    public sealed class ServerLockingInfo
    {
        public ServerLockingInfo(string lockingCriteria, string lockInfo)
        {
            LockingCriteria = lockingCriteria;
            LockInfo = lockInfo;
        }

        public string LockInfo { get; }

        public string LockingCriteria { get; }
    }
}
