/*
 * Reads the license text and its hash from an uninstallData element. GetPropertyValue is
 * overridden to look directly under the root, because this data has no sub node level.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    public sealed class RmsUninstallInfo : RmsInfoBase
    {
        private const string LicenseHashNodeName = "licenseHash";
        private const string LicenseNodeName = "license";

        public RmsUninstallInfo(XDocument document)
            : base("uninstallData", "")
        {
            SetProperties(document);
        }

        public string License { get; set; }

        public string LicenseHash { get; set; }

        protected override string GetPropertyValue(XDocument document, string propertyName)
        {
            // Reads the named child of the first uninstallData element only; a missing child gives
            // an empty string.
            return document.Descendants(RootNodeName).Select(node => node.XPathSelectElement(propertyName)).FirstOrDefault()?.Value ?? string.Empty;
        }

        protected override void SetProperties(XDocument document)
        {
            base.SetProperties(document);

            License = GetPropertyValue(document, LicenseNodeName);
            LicenseHash = GetPropertyValue(document, LicenseHashNodeName);
        }
    }
}
