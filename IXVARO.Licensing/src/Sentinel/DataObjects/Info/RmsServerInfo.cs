/*
 * Reads server identity and version details from the server section of an XML document. The XML
 * constructor parses immediately, while the parameterless one leaves strings null and numbers
 * zero.
 */
using System;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    public sealed class RmsServerInfo : RmsApplicationContextInfoBase
    {
        public RmsServerInfo(XDocument document)
            : base("server")
        {
            SetProperties(document);
        }

        public RmsServerInfo()
            : base("server") { }
        
        public int BuildId { get; set; }

        public string HostName { get; set; }

        public string IpAddress { get; set; }

        public string Locale { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public string OsFamily { get; set; }

        public int PointId { get; set; }

        public string VendorLicenseManagerId { get; set; }

        protected override void SetProperties(XDocument document)
        {
            base.SetProperties(document);

            // The four numeric fields go through Convert.ToInt32, so a missing element (read as
            // empty text) or a non-numeric one throws FormatException. The string fields below
            // simply become empty instead.
            MajorVersion = Convert.ToInt32(GetPropertyValue(document, "majorVersion"));
            MinorVersion = Convert.ToInt32(GetPropertyValue(document, "minorVersion"));
            PointId = Convert.ToInt32(GetPropertyValue(document, "pointId"));
            BuildId = Convert.ToInt32(GetPropertyValue(document, "buildId"));
            Locale = GetPropertyValue(document, "locale");
            VendorLicenseManagerId = GetPropertyValue(document, "vendorLicenseManagerId");
            OsFamily = GetPropertyValue(document, "osFamily");
            IpAddress = GetPropertyValue(document, "ipAddress");
            HostName = GetPropertyValue(document, "hostName");
        }
    }
}
