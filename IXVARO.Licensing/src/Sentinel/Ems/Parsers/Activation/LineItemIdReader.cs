/*
 * Reads the integer ids of line items whose activationAllowed child is exactly "true".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.Ems.Parsers.Activation
{
    internal class LineItemIdReader : ILineItemIdReader
    {
        public IEnumerable<int> GetLineItemIds(XDocument xDocument)
        {
            xDocument.ThrowIfNoNodesWithName("lineItem");
            // The query is deferred, so a non-numeric lineItemId only throws from Convert.ToInt32
            // when the result is enumerated.
            return from l
                       in xDocument.Descendants("lineItem")
                   where l.Element("activationAllowed") != null &&
                         l.Element("activationAllowed").Value.Equals("true")
                   from n
                       in l.Descendants("lineItemId")
                   select Convert.ToInt32(n.Value);
        }
    }
}
