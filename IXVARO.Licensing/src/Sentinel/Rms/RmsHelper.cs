/*
 * Adds a string extension that parses XML text into an XDocument.
 */
using System.Xml;
using System.Xml.Linq;
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms
{
    internal static class RmsHelper
    {
        public static XDocument ToXDocument(this string infoString)
        {
            var xmlDocument = new XmlDocument();
            // LoadXml throws XmlException on malformed text. The conversion then goes through
            // another ToXDocument extension that takes an XmlDocument.
            xmlDocument.LoadXml(infoString);

            return xmlDocument.ToXDocument();
        }
    }
}
