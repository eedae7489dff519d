using System;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    /// <summary>
    /// Feature record. It adds the pool and queue counters of a feature to the common fields.
    /// </summary>
    public sealed class RmsFeatureInfo : RmsCommonInfoBase
    {
        public RmsFeatureInfo()
            : base() { }

        public RmsFeatureInfo(XDocument document)
            : base()
        {
            // Fills the common fields first through base.SetProperties, then the counters below.
            SetProperties(document);
        }

        /// <summary>
        /// Specifies the total number of available commuted keys.
        /// </summary>
        public long CommutedKeys { get; set; }

        /// <summary>
        /// Specifies the number of pool keys that remain in the total pool after a commuter license is created.
        /// </summary>
        public string CommuterKeysLeft { get; set; }

        /// <summary>
        /// Indicates a corresponding feature is a grace feature in this license.
        /// </summary>
        public bool IsGraceLicense { get; set; }

        /// <summary>
        /// Specifies the number of licenses that can be obtained from the Free Pool, either available or ready to be consumed.
        /// </summary>
        public long LicensesFromFreePool { get; set; }

        /// <summary>
        /// Specifies the number of licenses that can be obtained from the Reserved pool, either available or ready to be consumed.
        /// </summary>
        public long LicensesFromReserved { get; set; }

        /// <summary>
        /// Specifies the number of activations in the queue waiting to obtain license keys from the Free Pool.
        /// </summary>
        public long QueuedLicensesFromFreePool { get; set; }

        /// <summary>
        /// Specifies the number of activations in the queue waiting to obtain license keys from the Reserved pool.
        /// </summary>
        public long QueuedLicensesFromReserved { get; set; }

        /// <summary>
        /// Specifies the number of activations in the queue for computing grants.
        /// </summary>
        public long QueueLength { get; set; }

        /// <summary>
        /// Specifies the number of licenses required to run this feature.
        /// </summary>
        public long TotalLicensesRequired { get; set; }

        /// <summary>
        /// Specifies the total number of pool keys that contain reserved licenses.
        /// </summary>
        public long TotalReserved { get; set; }

        protected override void SetProperties(XDocument document)
        {
            base.SetProperties(document);

            // These counters go through Convert.ToInt64, so each element must be present and
            // numeric, or a FormatException ends the read.
            this.TotalReserved = Convert.ToInt64(GetPropertyValue(document, "totalResv"));
            this.LicensesFromReserved = Convert.ToInt64(GetPropertyValue(document, "licFromResv"));
            this.QueuedLicensesFromReserved = Convert.ToInt64(GetPropertyValue(document, "qlicFromResv"));
            this.LicensesFromFreePool = Convert.ToInt64(GetPropertyValue(document, "licFromFreePool"));
            this.QueuedLicensesFromFreePool = Convert.ToInt64(GetPropertyValue(document, "qlicFromFreePool"));
            this.QueueLength = Convert.ToInt64(GetPropertyValue(document, "queueLength"));
            this.TotalLicensesRequired = Convert.ToInt64(GetPropertyValue(document, "totLicReqd"));
            this.CommutedKeys = Convert.ToInt64(GetPropertyValue(document, "commutedKeys"));
            // Left as a string so the Sentinel maximum can show as "No Limit".
            this.CommuterKeysLeft = GetNumberAsString(document, "commuterKeysLeft");
            this.IsGraceLicense = GetPropertyValue(document, "commutedKeys") == "1";
        }
    }
}
