/*
 * Edits a group activation response so it can be sent back as a request. Load keeps the document
 * and checks whether any attribute is named CLIENT_1_CRITERIA or PRIMARY_1_CRITERIA. If so, it
 * sets RequiresMachineId and parses LockSelector. ToXContainer then changes the first
 * groupActivation element in place: it writes Quantity into every activation and, when a machine
 * id is required, writes MachineId into the first matching associatedAttribute. Load must be
 * called before ToXContainer or ToXmlString, because until then _document is null.
 */
using System.Globalization;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.Ems.Parsers.Activation
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides an implementation of <see cref="IGroupActivationBuilder"/>.
    /// </summary>
    internal class GroupActivationBuilder : IGroupActivationBuilder
    {
        private XDocument _document;

        /// <summary>
        /// With these defaults, a caller that sets nothing gets a quantity of "1" and an empty
        /// machine id value.
        /// </summary>
        public GroupActivationBuilder()
        {
            MachineId = string.Empty;
            Quantity = 1;
        }

        /// <summary>
        /// Stays 0 when no locking criteria is found, and keeps its earlier value if Load is called
        /// again with a document that has none.
        /// </summary>
        public int LockSelector { get; private set; }

        public string MachineId { get; set; }

        public int Quantity { get; set; }

        public bool RequiresMachineId { get; private set; }

        /// <summary>
        /// Loads an xml representation a group activation xml response.
        /// </summary>
        /// <param name="document">An <see cref="XDocument"/> representization of a group activation xml response.</param>
        public void Load(XDocument document)
        {
            _document = document;
            // The names are compared exactly and case-sensitively against the text of any
            // attributeName below each attribute.
            RequiresMachineId = GetAttributesWithLockingCritera(_document).Any();
            if (RequiresMachineId)
            {
                LockSelector = GetLockSelector(_document);
            }
        }

        /// <summary>
        /// Gets the group activation of the loaded document as an xml string.
        /// </summary>
        /// <returns>The group activation as an xml string.</returns>
        public string ToXmlString()
        {
            // SaveOptions.None keeps the indented formatting of XElement.ToString.
            return ToXContainer().ToString(SaveOptions.None);
        }

        /// <summary>
        /// Gets the group activation of the loaded document in <see cref="XContainer"/> representation.
        /// </summary>
        /// <returns>An <see cref="XContainer"/> of the group activation.</returns>
        public XContainer ToXContainer()
        {
            // The element comes from the loaded document rather than a copy, so each call changes
            // _document again; First throws InvalidOperationException if the document has no
            // groupActivation.
            var groupActivation = _document.Descendants("groupActivation").First();
            SetQuantity(groupActivation, Quantity);
            if (RequiresMachineId)
            {
                SetMachineId(groupActivation, MachineId);
            }
            return groupActivation;
        }

        private static IEnumerable<XContainer> GetActivations(XContainer document)
        {
            return document.Descendants("activation");
        }

        private static IEnumerable<XElement> GetAttributesWithLockingCritera(XDocument document)
        {
            return document.Descendants("attribute")
                .Where(
                    attr =>
                        attr.Descendants("attributeName")
                            .Any(
                                attrName =>
                                    attrName.Value.Equals("CLIENT_1_CRITERIA") ||
                                    attrName.Value.Equals("PRIMARY_1_CRITERIA")));
        }

        private static int GetLockSelector(XDocument document)
        {
            // The first locking attribute's first attributeValue is read as hexadecimal, so "1A"
            // gives 26; a "0x" prefix or a non-hex value makes int.Parse throw.
            return
                int.Parse(
                    GetAttributesWithLockingCritera(document)
                        .First()
                        .Descendants("attributeValue")
                        .First()
                        .Value, NumberStyles.HexNumber);
        }

        private static void SetMachineId(XContainer document, string machineId)
        {
            // Only the first associatedAttribute named CLIENT_1_INFO or PRIMARY_1_INFO is set;
            // First throws if there is none.
            document.Descendants("associatedAttribute")
                .Where(
                    n =>
                        n.Descendants("attributeName")
                            .Any(
                                attrName =>
                                    attrName.Value.Equals("CLIENT_1_INFO") ||
                                    attrName.Value.Equals("PRIMARY_1_INFO")))
                .First()
                .Descendants("attributeValue")
                .First()
                .Value = machineId;
        }

        private static void SetQuantity(XContainer document, int quantity)
        {
            foreach (var item in GetActivations(document))
            {
                // Invariant culture keeps the digits culture-independent; an activation without a
                // quantity child makes First throw.
                item.Elements("quantity").First().Value = quantity.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
