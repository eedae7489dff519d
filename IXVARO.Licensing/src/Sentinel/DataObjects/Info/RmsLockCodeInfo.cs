/*
 * Holds the selector and value pair of a lockCode entry read from XML. The parameterless
 * constructor leaves both properties null.
 */
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    public sealed class RmsLockCodeInfo : RmsApplicationContextInfoBase
    {
        public RmsLockCodeInfo()
            : base("lockCode")
        {
        }

        public RmsLockCodeInfo(XDocument document)
            : base("lockCode")
        {
            SetProperties(document);
        }

        public string Selector { get; set; }

        public string Value { get; set; }

        protected override void SetProperties(XDocument document)
        {
            base.SetProperties(document);

            // Missing elements give empty strings rather than null.
            Selector = GetPropertyValue(document, "selector");
            Value = GetPropertyValue(document, "value");
        }
    }
}
