/*
 * Record of one entitlement's activation: its ID, its license string and the activation IDs issued
 * under it.
 */
using System.Collections.Generic;

namespace IXVARO.Licensing.Entities
{
    // ReSharper disable once ClassNeverInstantiated.Local
    internal class ActivationDetail
    {
        /// <summary>
        /// Starts with an empty list so ActivationIds is not null for callers that enumerate it.
        /// </summary>
        public ActivationDetail()
        {
            ActivationIds = new List<ActivationIdDetail>();
        }

        /// <summary>
        /// Stores the given sequence reference as is, with no null check.
        /// </summary>
        public ActivationDetail(string eid, string licenseString, IEnumerable<ActivationIdDetail> activationIds)
        {
            Eid = eid;
            LicenseString = licenseString;
            ActivationIds = activationIds;
        }

        public IEnumerable<ActivationIdDetail> ActivationIds { get; set; }
        public string Eid { get; set; }
        public string LicenseString { get; set; }
    }
}
