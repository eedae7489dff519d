using IXVARO.Licensing.Sentinel.Rms.Deactivation;
using System.Collections.Generic;

using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.Ems
{
    /*This is the interface for all communications to the Ems. */

    internal interface IEmsCore
    {
        /*Bulk activation of products*/
        XDocument BulkActivateProducts(string licenseKey, string machineId, IEnumerable<string> productIds);

        /*Get product keys under a license key*/
        XDocument GetProductIds(string licenseKey);

        /*Generate permission tickets in jwt format */
        XDocument GenerateRevocationPermissionTicket(string licenseKey, string activationId);

        /*Uploads lic files base64 encoded with changes from LLux*/
        void UploadRevocationProof(string licenseKey, IEnumerable<RevocationProof> revocationProofs);
    }
}
