/*
 * Reads values out of XElement trees and returns "" (or null, for the attribute lookups) instead
 * of throwing when something is absent. Child lookups take the first direct child whose local name
 * matches, so namespaces are ignored. SafeMultiLineValue goes through the private multi-line
 * parser, which reads only a CDATA first node and turns its null into "". FromXElement
 * deserializes with XmlSerializer, logs any failure and then rethrows it.
 */
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PriviDor.QuaroVik.ExtensionLibrary;

public static class XElementExtensions
{
    public static string SafeAttribute(this XElement e, string attrName)
    {
        var result  = "";
        // A missing attribute gives null, which is mapped to ""; a null element still throws.
        var attrVal = e.Attribute(attrName);
        if (attrVal != null)
            result = attrVal.Value;
        return result;
    }

    public static string SafeMultiLineValue(this XElement e, string fieldName = "value")
    {
        var result = "";

        var resultCandidate = e.ParseXmlMultiLineFieldValue(fieldName);
        if (resultCandidate != null)
            result = resultCandidate;

        return result;
    }
    
    /// <summary>
    /// The element's own text (all descendant text joined), "" for a null element.
    /// </summary>
    public static string SafeValue(this XElement e) => e?.Value ?? "";

    /// <summary>
    /// The value comes only from a leading CDATA node, so a plain text first node yields "" here.
    /// </summary>
    public static (string name, string value) ReadCellebriteSimpleField(this XElement xe) =>
        (xe.Attribute("name")?.Value ?? "", (xe.FirstNode as XCData)?.Value ?? "");

    private static string ParseXmlMultiLineFieldValue(this XElement element, string fieldName)
    {
        var result = "";

        var matchingElement =
            element.Elements().FirstOrDefault(xEle => xEle.Name.LocalName == fieldName);

        if (matchingElement == null)
            return result;

        // A child whose first node is plain text, not CDATA, gives "".
        result = (matchingElement.FirstNode as XCData)?.Value ?? "";

        // On this path only underscores are trimmed, so "___________Note__" becomes "Note".
        if (result.Trim().IndexOf("___________", System.StringComparison.Ordinal) == 0)
            return result.Trim('_');

        return result.Trim();
    }

    public static string ParseXmlFieldValue(this XElement element, string fieldName)
    {
        var result = "";

        var matchingElement =
            element.Elements().FirstOrDefault(xEle => xEle.Name.LocalName == fieldName);
        // Value joins the text of all descendants, not just direct text.
        if (matchingElement != null)
            result = matchingElement.Value;

        return result;
    }

    // https://stackoverflow.com/questions/469628/check-if-element-exists-xelement-exist
    public static string ParseXmlAttribute(this XElement element, string fieldName, string attributeName)
    {
        // Starts as null, so a missing child or attribute returns null, unlike
        // ParseXmlFieldValue's "".
        string result = null;

        var matchingElement =
            element.Elements().FirstOrDefault(xEle => xEle.Name.LocalName == fieldName);

        if (matchingElement != null) result = matchingElement.Attribute(attributeName)?.Value;

        return result;
    }
    
    public static string ParseXmlDataField(this XElement element, string fieldName, string attribute)
    {
        string result = null;

        var matchingElement =
            element.Elements().FirstOrDefault(xEle => xEle.Name.LocalName == fieldName);

        if (matchingElement != null) result = matchingElement.Attribute(attribute)?.Value;

        return result;
    }

    public static T FromXElement<T>(this XElement xElement)
    {
        try
        {
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(xElement.CreateReader());
        }
        catch (System.Exception ex)
        {
            LogEx.Exception(ex, "FromXElement()");
            // The bare throw keeps the original stack trace after logging.
            throw;
        }
    }
}
