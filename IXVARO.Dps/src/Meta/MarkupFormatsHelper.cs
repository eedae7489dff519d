/*
 * Reads text out of XML metadata nodes by XPath, returning an empty string when nothing matches so
 * callers can assign results without null checks.
 */
using System.Linq;
using System.Text;
using System.Xml;

namespace IXVARO.Dps.Meta
{
    internal static class MarkupFormatsHelper
    {
        public static string SingleNodeValue(XmlNode metaNode, XmlNamespaceManager ns, string fieldXpath)
        {
            XmlNode tempNode = metaNode.SelectSingleNode(fieldXpath, ns);

            if (tempNode == null)
                return string.Empty;

            return tempNode.InnerText ?? string.Empty;
        }

        public static string MultiNodeValue(XmlNode metaNode, XmlNamespaceManager ns, string fieldXpath)
        {
            StringBuilder sb = new StringBuilder();
            XmlNodeList tempNodeList = metaNode.SelectNodes(fieldXpath, ns);

            if (tempNodeList == null)
                return string.Empty;

            int i = 0;
            foreach (XmlNode node in tempNodeList)
            {
                // Node texts are joined with one space between them, so two keyword nodes a and b
                // give "a b", and no matches give an empty string.
                if (++i > 1)
                    sb.Append(" ");

                sb.Append(node.InnerText);
            }
            return sb.ToString();
        }
    }
}
