/*
 * Contract that reads an EMS auth token out of an XML document.
 */
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.Ems.Parsers.AuthToken
{
    internal interface IEmsTokenParser
    {
        EmsAuthToken Parse(XDocument document);
    }
}
