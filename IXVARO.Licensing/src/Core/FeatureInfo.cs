/*
 * Holds the license state of one feature and derives free and capped totals from it, using
 * UnlimitedLicenseValue in place of real counts whenever IsUnlimited is set.
 */
using System;

namespace IXVARO.Licensing.Core
{
    public class FeatureInfo
    {
        public const long UnlimitedLicenseValue = 20971520 + 40;

        public FeatureInfo()
        { }

        /// <summary>
        /// Writes UnlimitedLicenseValue into TotalLicenses for unlimited features; IsCommuter,
        /// LifetimeMinutes and Version are not copied and keep their defaults.
        /// </summary>
        internal FeatureInfo( FeatureInfo featureInfo ) : this()
        {
            IsTrial = featureInfo.IsTrial;
            IsUnlimited = featureInfo.IsUnlimited;
            FeatureName = featureInfo.FeatureName;
            TotalLicenses = featureInfo.IsUnlimited ? UnlimitedLicenseValue : featureInfo.TotalLicenses;
            ExpirationDate = featureInfo.ExpirationDate;
            LicensesInUse = featureInfo.LicensesInUse;
            Selected = featureInfo.Selected;
            LicensesUnDock = featureInfo.LicensesUnDock;
        }

        public DateTime ExpirationDate { get; set; }
        public string FeatureName { get; set; }

        /// <summary>
        /// Unlimited features report the constant; otherwise total minus in use, e.g. 10 - 3 = 7,
        /// going negative if more are in use than exist.
        /// </summary>
        public long FreeLicenses
        {
            get { return IsUnlimited ? UnlimitedLicenseValue : TotalLicenses - LicensesInUse; }
        }

        public bool IsCommuter { get; set; }
        public bool IsTrial { get; set; }
        public bool IsUnlimited { get; set; }
        public long LicensesInUse { get; set; }
        public long LicensesUnDock { get; set; }
        public TimeSpan LifetimeMinutes { get; set; }
        public bool Selected { get; set; }

        /// <summary>
        /// Caps TotalLicenses at UnlimitedLicenseValue before the int cast, e.g. 30000000 comes
        /// back as the cap; smaller values pass through unchanged.
        /// </summary>
        public int TotalLicences
        {
            get { return (int) (TotalLicenses > UnlimitedLicenseValue ? UnlimitedLicenseValue : TotalLicenses); }
        }

        public long TotalLicenses { get; set; }

        public string Version { get; set; }
    }
}
