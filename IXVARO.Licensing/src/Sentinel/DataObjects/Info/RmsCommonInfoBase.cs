using System;
using System.Collections.Generic;
using System.Xml.Linq;
using IXVARO.Licensing.Sentinel.Rms;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    /// <summary>
    /// Base for the feature and license records, which share one set of fields. The sub node name
    /// passed on is "feature", so every read looks inside the first "feature" element of the
    /// answer.
    /// </summary>
    public abstract class RmsCommonInfoBase : RmsApplicationContextInfoBase
    {
        /// <summary>
        /// Each derived type calls SetProperties itself once the constructor chain has finished.
        /// The parameterless constructors leave every field at its default.
        /// </summary>
        protected RmsCommonInfoBase()
            : base("feature") { }

        /// <summary>
        /// Date and time when ACTIVATION request is executed.
        /// </summary>
        public string ActivationBirthTime { get; set; }

        /// <summary>
        /// Date and time when ACTIVATION GRACE PERIOD will be over.
        /// </summary>
        public string ActivationExpiryTime { get; set; }

        /// <summary>
        /// Unique label of the license in the SMD.
        /// </summary>
        public string Aid { get; set; }

        /// <summary>
        /// Date and time when license first got activated.
        /// </summary>
        public DateTime BirthTime { get; set; }

        /// <summary>
        /// Indicates whether the License Manager should consider elapsed time or storage time.
        /// </summary>
        public bool CheckTimeTamper { get; set; }

        /// <summary>
        /// Holds selectors in planning for sub-activation.
        /// </summary>
        public IReadOnlyCollection<string> ClientLockInfo { get; set; }

        /// <summary>
        /// Indicates a value for cloud usage. 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool CloudUsageFlag { get; set; }

        /// <summary>
        /// Specifies the Activation Server ID from which during an activation, a license is moved to a different Activation Server.
        /// </summary>
        public string CommutedFromServer { get; set; }

        /// <summary>
        /// Specifies the maximum number of checkout days allowed.
        /// </summary>
        public string CommuterMaxCheckoutDays { get; set; }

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
        /// GracePeriodCalendarDays Indicates the number of GRACE PERIOD calendar days to allow when an activation is unable to reach 
        /// the Activation Server when a connection is required and no PRIMARY LOCKING is defined
        /// </summary>
        public int GracePeriodCalendarDays { get; set; }

        /// <summary>
        /// Indicates the number of hours to allow when an activation is unable to reach the Activation Server when 
        /// a connection is required and no PRIMARY LOCKING is defined for the license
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
        /// IsNodeLocked indicates whether node-locking is required or not, 
        /// </summary>
        public int IsNodeLocked { get; set; }

        /// <summary>
        /// Indicates a value for Make License Redundant. 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool IsRedundant { get; set; }

        /// <summary>
        /// int value for the field byte offset 227: Can Run Stand-Alone
        /// </summary>
        public int IsStandalone { get; set; }

        /// <summary>
        /// Indicates a value for DEMO. 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public bool IsTrialLicense { get; set; }

        /// <summary>
        /// Indicates the license is unlimited and can be shared by an unlimited number of activations.
        /// </summary>
        public bool IsUnlimited { get; set; }

        /// <summary>
        /// Specifies lifetime, in seconds, of a pool key.
        /// </summary>
        public long KeyLifetime { get; set; }

        /// <summary>
        /// Indicates whether the license originated from Vendor Portal (VECD) or a file.
        /// </summary>
        public bool LicenseSource { get; set; }

        /// <summary>
        /// Specifies the license model: 1: Shortterm. 2: Node-Locked. 3: Subscription. 4: Other.
        /// </summary>
        public int LicenseType { get; set; }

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
        public int LocalRequestLockCriteriaMinNum { get; protected set; }

        /// <summary>
        /// Indicates a value for “Enable minimum activations required for CLIENT locking”. 
        /// 0 (zero): Disabled. 1: Enabled.
        /// </summary>
        public int LocalRequestLockCriteriaRequired { get; set; }

        /// <summary>
        /// Specifies how any combination of SUB-NETWORK, SITE, SECONDARY SERVER, or CLIENT locking criteria can 
        /// be used to control licensing on the machines.
        /// </summary>
        public int LockingCriteria { get; set; }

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
        /// Specifies the number of Primary Activation Servers allowed to run.
        /// </summary>
        public int NumServers { get; set; }

        /// <summary>
        /// Specifies the number of subnets after which license unlocking occurs when SUB-NETWORK locking is selected.
        /// </summary>
        public int NumSubnets { get; set; }

        /// <summary>
        /// Specifies the product ID to which the feature belongs.
        /// </summary>
        public int Pid { get; set; }

        /// <summary>
        /// Specifies the vendor re-created using ID and Password matching.
        /// </summary>
        public string PlainVendorInfo { get; set; }

        /// <summary>
        /// This value is a combination of delimited Locking Criteria values set with the Locking Criteria enumeration values
        /// </summary>
        public string ServerLockingInfo { get; set; }

        /// <summary>
        /// Specifies how any combination of SESSION, CLIENT, or USER sharing criteria can be used to control licensing on the machines.
        /// </summary>
        public int SharingCriteria { get; set; }

        /// <summary>
        /// Specifies the limit to the number of licenses the Activation Server satisfies via stealing or borrowing.
        /// </summary>
        public string SharingLimit { get; set; }

        /// <summary>
        /// Specifies the costing or rendering licenses that have usage quotas assigned to them.
        /// </summary>
        public IReadOnlyCollection<string> SiteLicenseInfo { get; set; }

        /// <summary>
        /// Specifies a maximum number of licenses that the Activation Server can issue at any point in time, independent of other factors.
        /// </summary>
        public string SoftNumLicenses { get; set; }

        /// <summary>
        /// Indicates the trial policy that Rms should apply to the feature, for trial or Demo licenses.
        /// 0. TIMED Completely Authorized - both elapsed time and executions are checked.
        /// 1. EXECUTIONAL Expired - the number of executions (trialExecutionCount) allowed within the trial period is over.
        ///                  However, no expiration has been made for elapsed time.
        /// 2. TIMED Expired - the elapsedtime (trialDays, trialSeconds) allowed within the trial period is over. However, 
        ///              the number of executions (trialExecutionCount) is not checked and will remain at 0 (zero).
        /// 3. TIMED Corrupt - the identity of a netmachine-locked trial has been changed.
        /// 4. TIMED Counter Corrupt - the system time has been advanced, requiring a new token to be requested from the Activation Server.
        /// 5. EXECUTIONAL First - this is the first time the trial is executed. No logging has ever been maintained for this key.
        /// 6. EXECUTIONAL Completely Authorized - The trial is not TIMED, or is yet to be honored.
        /// </summary>
        public int TrialCurrentStatus { get; set; }

        /// <summary>
        /// Specifies the number of days to start the trial period. This value, if > 0 (zero), shows the total overall trial period.
        /// </summary>
        public string TrialDays { get; set; }

        /// <summary>
        /// Specifies the number of trial period days that has been expired during an evaluation.
        /// </summary>
        public int TrialDaysCount { get; set; }

        /// <summary>
        /// Specifies the remaining number of trial period days.
        /// </summary>
        public int TrialDaysLeft { get; set; }

        /// <summary>
        /// Specifies the number of times the trial store generates a request to the Activation Server to validate 
        /// whether an execution of a program is authorized for use.
        /// </summary>
        public int TrialExecutionCount { get; set; }

        /// <summary>
        /// 	Specifies how many executional trial program executions remain.
        /// </summary>
        public int TrialExecutionsLeft { get; set; }

        /// <summary>
        /// Specifies the overall usage period of a trial license in terms of elapsed time (DAYS:HOURS:SECONDS).
        /// </summary>
        public string TrialSeconds { get; set; }

        /// <summary>
        /// Specifies the number of seconds remaining in the trial period.
        /// </summary>
        public int TrialSecondsLeft { get; set; }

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

        /// <summary>
        /// Reads fields in a fixed order and stops at the first one that fails to convert. A
        /// missing element comes back as an empty string. Convert.ToInt32 and Convert.ToInt64
        /// reject an empty string with a FormatException, so every numeric element read this way
        /// must be present. Reads done through GetNumberAsString, GetDateTimePropertyValue and the
        /// flag comparisons accept a missing element.
        /// </summary>
        protected override void SetProperties(XDocument document)
        {
            // Runs the base checks first, so a null document returns before any field is read and
            // all fields keep their defaults.
            base.SetProperties(document);
            this.FeatureName = GetPropertyValue(document, "featureName");
            this.Version = GetPropertyValue(document, "featureVersion");

            // Must be set before IsTrialLicense, which is derived from it.
            this.LicenseType = Convert.ToInt32(GetPropertyValue(document, "licType"));
            // A derived value, not read from the answer. It is true only when licType equals
            // RmsCore.TrialLicenseType.
            this.IsTrialLicense = this.LicenseType == RmsCore.TrialLicenseType;

            this.NumLicenses = Convert.ToInt64(GetPropertyValue(document, "numLicenses"));
            // Uses ">=" so that any count at or above the Sentinel maximum counts as unlimited.
            // For example, a count equal to RmsCore.SentinelLicenseCountMax gives true, and one
            // below it gives false.
            this.IsUnlimited = this.NumLicenses >= RmsCore.SentinelLicenseCountMax;

            this.SharingCriteria = Convert.ToInt32(GetPropertyValue(document, "sharingCrit"));
            this.HoldingCriteria = Convert.ToInt32(GetPropertyValue(document, "holdingCrit"));
            // Kept as a string so the maximum can show as "No Limit". Text that is not a number,
            // including an empty value, is passed through unchanged.
            this.HoldTime = GetNumberAsString(document, "holdTime");
            this.VendorInfo = GetPropertyValue(document, "vendorInfo");
            this.KeyLifetime = Convert.ToInt64(GetPropertyValue(document, "keyLifeTime"));
            this.SharingLimit = GetNumberAsString(document, "sharingLimit");
            this.SoftNumLicenses = GetNumberAsString(document, "softNumLicenses");
            this.IsStandalone = Convert.ToInt32(GetPropertyValue(document, "isStandalone"));

            // Flags are true only for the exact text "1". Any other text, "true", or a missing
            // element gives false.
            this.CheckTimeTamper = GetPropertyValue(document, "checkTimeTamper") == "1";
            this.IsAdditive = GetPropertyValue(document, "isAdditive") == "1";
            this.IsRedundant = GetPropertyValue(document, "isRedundant") == "1";
            this.MajorityRule = GetPropertyValue(document, "majorityRule") == "1";
            this.LogEncryptLevel = Convert.ToInt32(GetPropertyValue(document, "logEncryptLevel"));
            this.ServerLockingInfo = GetPropertyValue(document, "serverLockingInfo");
            this.IsCommuter = GetPropertyValue(document, "isCommuter") == "1";
            this.CommuterMaxCheckoutDays = GetNumberAsString(document, "commuterMaxCheckoutDays");
            this.GracePeriodFlag = GetPropertyValue(document, "gracePeriodFlag") == "1";
            this.GracePeriodCalendarDays = Convert.ToInt32(GetPropertyValue(document, "gracePeriodCalendarDays"));
            this.GracePeriodElapsedHours = Convert.ToInt32(GetPropertyValue(document, "gracePeriodElapsedHours"));
            this.LocalRequestLockCriteriaFlag = GetPropertyValue(document, "localRequestLockCritFlag") == "1";
            this.LocalRequestLockCriteriaRequired = Convert.ToInt32(GetPropertyValue(document, "localRequestLockCritRequired"));
            this.LocalRequestLockCriteriaFloat = Convert.ToInt32(GetPropertyValue(document, "localRequestLockCritFloat"));
            this.LicenseVersion = Convert.ToInt32(GetPropertyValue(document, "licenseVersion"));
            this.PlainVendorInfo = GetPropertyValue(document, "plainVendorInfo");
            this.VmDetection = GetPropertyValue(document, "vmDetection") == "1";

            // Epoch seconds converted to local time. 0 or a non-numeric value other than "never"
            // gives DateTime.MinValue. A negative value or "never" gives DateTime.MaxValue.
            this.BirthTime = GetDateTimePropertyValue(document, "birthTime");
            this.DeathTime = GetDateTimePropertyValue(document, "deathTime");
            this.Eid = GetPropertyValue(document, "eid");
            this.Pid = Convert.ToInt32(GetPropertyValue(document, "pid"));
            this.Fid = Convert.ToInt32(GetPropertyValue(document, "fid"));
            this.Aid = GetPropertyValue(document, "aid");
            this.CloudUsageFlag = GetPropertyValue(document, "cloudUsageFlag") == "1";
            this.LicenseSource = GetPropertyValue(document, "licSource") == "1";
            this.TrialDays = GetNumberAsString(document, "trialDays");
            this.TrialSeconds = GetNumberAsString(document, "trialSeconds");
            // Stored as text in the current culture's "G" format. If the date cannot be built, the
            // raw answer text is kept instead.
            this.ActivationBirthTime = GetDateTimePropertyValueAsString(document, "activationBirthTime");
            this.ActivationExpiryTime = GetDateTimePropertyValueAsString(document, "activationExpiryTime");
            // A space-separated list. An empty or missing element gives an empty collection, and
            // repeated spaces produce no empty entries.
            this.ClientLockInfo = GetPropertyValue(document, "clLockInfo").Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            this.CommutedFromServer = GetPropertyValue(document, "commutedFromServer");
            this.IsNodeLocked = Convert.ToInt32(GetPropertyValue(document, "isNodeLocked"));
            this.LocalRequestLockCriteriaMinNum = Convert.ToInt32(GetPropertyValue(document, "localRequestLockCritMinNum"));
            this.LockingCriteria = Convert.ToInt32(GetPropertyValue(document, "lockingCrit"));
            this.NumServers = Convert.ToInt32(GetPropertyValue(document, "numServers"));
            this.NumSubnets = Convert.ToInt32(GetPropertyValue(document, "numSubnets"));
            // Parsed the same way as ClientLockInfo: split on spaces, with empty entries dropped.
            this.SiteLicenseInfo = GetPropertyValue(document, "siteLicenseInfo").Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);

            this.TrialExecutionCount = Convert.ToInt32(GetPropertyValue(document, "trialExecutionCount"));
            this.TrialExecutionsLeft = Convert.ToInt32(GetPropertyValue(document, "trialExecutionsLeft"));
            this.TrialCurrentStatus = Convert.ToInt32(GetPropertyValue(document, "trialCurrentStatus"));
            this.TrialDaysCount = Convert.ToInt32(GetPropertyValue(document, "trialDaysCount"));
            this.TrialDaysLeft = Convert.ToInt32(GetPropertyValue(document, "trialDaysLeft"));
            this.TrialSecondsLeft = Convert.ToInt32(GetPropertyValue(document, "trialSecondsLeft"));
        }
    }
}
