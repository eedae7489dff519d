using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.Ems.Parsers.Activation
{
    /// <summary>
    /// One template may contain several line items, so several ids are returned.
    /// </summary>
    internal interface ILineItemIdReader
    {
        /*Read line item id from the group activation template or generation response*/
        IEnumerable<int> GetLineItemIds(XDocument xDocument);

    }
}
