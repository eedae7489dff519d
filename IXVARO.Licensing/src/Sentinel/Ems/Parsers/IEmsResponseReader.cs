using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.Ems.Parsers
{
    /*Interface for parsing EMS Response xml into meaningful objects*/
    internal interface IEmsResponseReader
    {
        /*Get license string from the xml response*/
        string GetLicenseString(XDocument document);

        /*Get get list of errors if any*/
        ErrorResponse GetErrorResponse(XDocument document);

        /*Get Revocation Permission Ticket*/
        byte[] GetPermissionTicket(XDocument document);

        /// <summary>
        /// Product keys returned here feed bulk activation of products.
        /// </summary>
        IEnumerable<string> GetEntitlementProductKeys(XDocument document);
    }
}
