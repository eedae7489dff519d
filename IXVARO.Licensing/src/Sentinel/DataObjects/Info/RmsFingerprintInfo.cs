/*
 * Builds a list of fingerprint criteria from an XML document. The constructor calls SetProperties
 * once, which runs the base checks and then turns each criteria element into an immutable
 * FingerprintCriterion. A criterion's ToString renders it as indented JSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    public sealed class RmsFingerprintInfo : RmsApplicationContextInfoBase
    {
        public IList<FingerprintCriterion> Criteria { get; } = new List<FingerprintCriterion>();

        public RmsFingerprintInfo(XDocument document)
            : base("fingerprint")
        {
            SetProperties(document);
        }

        protected override void SetProperties(XDocument document)
        {
            base.SetProperties(document);

            // Unlike GetPropertyValue, which reads only the first sub node, SelectMany collects
            // criteria elements from every sub node under every root node, in document order. If
            // no such elements exist, Criteria stays empty.
            foreach (var criteriaNode in document.Descendants(RootNodeName).Descendants(SubNodeName)
                .SelectMany(node => node.XPathSelectElements("criteria")))
            {
                var name = criteriaNode.XPathSelectElement("name").Value;
                var selector = criteriaNode.XPathSelectElement("selector").Value;
                var hashValue = criteriaNode.XPathSelectElement("hash").Value;
                // The raw value sits one level deeper than the other three fields, inside the item
                // child of each criteria element.
                var rawValue = criteriaNode.XPathSelectElement("item").XPathSelectElement("rawValue").Value;
                Criteria.Add(new FingerprintCriterion(name, selector, hashValue, rawValue));
            }
        }
    }

    public sealed class FingerprintCriterion
    {
        public FingerprintCriterion(string name, string selector, string hashValue, string rawValue)
        {
            Name = name;
            Selector = selector;
            HashValue = hashValue;
            RawValue = rawValue;
        }

        public string HashValue{ get; }

        public string Name { get; }

        public string RawValue{ get; }

        public string Selector { get; }

        /// <summary>
        /// Newtonsoft serializes the four public properties as indented JSON.
        /// </summary>
        public override string ToString() => JsonConvert.SerializeObject(this, Formatting.Indented);
    }
}
