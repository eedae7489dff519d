using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.Ems.Parsers.Activation
{
    /*Interface for creating license activation string based on the produtch licenses given*/
    internal interface IGroupActivationBuilder
    {
        /// <summary>
        /// Only needed when RequiresMachineId is true.
        /// </summary>
        string MachineId { get; set; }
        /// <summary>
        /// Number of units requested for each activated line item.
        /// </summary>
        int Quantity { get; set; }
        bool RequiresMachineId { get; }

        /*Initialize Builder with template*/
        void Load(XDocument activation);

        /*Return new xml with created string*/
        string ToXmlString();
    }
}
