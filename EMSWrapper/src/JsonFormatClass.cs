/*
 * Turns an HTTP reply body into the caller's chosen result type T, and turns a T back into JSON
 * text. Both directions dispatch on the upper-cased simple name of T. Dictionaries go through
 * JavaScriptSerializer and strings pass as raw text. XmlDocument goes through Newtonsoft's
 * JSON-to-XML conversion, and DataSet is built from that XML. formatResponse handles any other T
 * through the XmlDocument path, while getJsonString returns an empty string for it.
 */
using System;
using System.Net;
using System.Web.Script.Serialization;
using System.Data;
using System.Xml;
using System.IO;
using Newtonsoft.Json;

internal class JsonFormatClass<T>
{
    public T formatResponse(WebResponse httpResponse)
    {
        String EMSWrapperType = typeof(T).Name.ToUpper();

        if (EMSWrapperType.IndexOf("DICTIONARY") > -1)
        {
            return (T)getDictionaryObjectFromJson(httpResponse);
        }
        else if (EMSWrapperType.Equals("STRING"))
        {
            return (T)getJsonFromResponse(httpResponse);
        }
        else if (EMSWrapperType.Equals("DATASET"))
        {
            return (T)getDataSetFromJson(httpResponse);
        }
        else if (EMSWrapperType.Equals("XMLDOCUMENT"))
        {
            return (T)getXMLFromJson(httpResponse);
        }
        return (T)getXMLFromJson(httpResponse);
    }

    public String getJsonString(T obj)
    {
        String EMSWrapperType = typeof(T).Name.ToUpper();

        if (EMSWrapperType.IndexOf("DICTIONARY") > -1)
        {
            return getJsonFromDictionary(obj);
        }
        else if (EMSWrapperType.Equals("STRING"))
        {
            return obj.ToString();
        }
        else if (EMSWrapperType.Equals("DATASET"))
        {
            return getJsonFromDataSet(obj);
        }
        else if (EMSWrapperType.Equals("XMLDOCUMENT"))
        {
            return getJsonFromXML(obj);
        }
        return "";
    }

    private Object getDictionaryObjectFromJson(WebResponse httpResponse)
    {
        // Reads the whole body as text before deserializing directly into T.
        string result = (string)getJsonFromResponse(httpResponse); 
        JavaScriptSerializer js = new JavaScriptSerializer();
        Object dictionaryObject = js.Deserialize<T>(result);
        return dictionaryObject;
    }

    private Object getXMLFromJson(WebResponse httpResponse)
    {
        string json = (string)getJsonFromResponse(httpResponse);
        // The reply is wrapped under a single "items" key so the converter gets one root element
        // even when the reply has several top-level properties; an array reply also gets an
        // "items" root element holding one "items" element per entry.
        bool isArray = json.TrimStart().StartsWith("[");
        // For example, {"stat":"ok","sessionId":"x"} becomes a root element items holding child
        // elements stat and sessionId.
        json = "{items:" + json+"}";
        XmlDocument xmlDoc = isArray ? JsonConvert.DeserializeXmlNode(json, "items") : JsonConvert.DeserializeXmlNode(json);
        return xmlDoc;
    }

    private Object getDataSetFromJson(WebResponse httpResponse)
    {
        XmlDocument xmlDoc = (XmlDocument)getXMLFromJson(httpResponse);
        XmlNodeReader xmlReader = new XmlNodeReader(xmlDoc);
        DataSet ds = new DataSet();
        // ReadXml infers tables and columns from the element layout; EMSUtil later reads the
        // status and session id from the first inferred table.
        ds.ReadXml(xmlReader);
        return ds;
    }

    private Object getJsonFromResponse(WebResponse httpResponse)
    {
        // StreamReader detects the encoding from a byte-order mark and otherwise decodes as UTF-8.
        StreamReader reader = new StreamReader(httpResponse.GetResponseStream());
        string result = reader.ReadToEnd();
        reader.Close();
        return result;
    }

    private String getJsonFromDictionary(T dicObject)
    {
        JavaScriptSerializer js = new JavaScriptSerializer();
        String json = (String)js.Serialize(dicObject);
        return json;
    }

    private String getJsonFromDataSet(T ds)
    {
        JavaScriptSerializer js = new JavaScriptSerializer();
        // Convert.ChangeType and the cast through Object bridge from the generic T to the concrete
        // DataSet.
        DataSet _ds = (DataSet) (Object)Convert.ChangeType(ds, typeof(DataSet));
        XmlDocument xmlDoc = new XmlDocument();
        StringWriter sw = new StringWriter();
        XmlTextWriter xw = new XmlTextWriter(sw);
        // Writing without the schema keeps only the data elements, which are reparsed and handed
        // to Newtonsoft.
        _ds.WriteXml(xw, XmlWriteMode.IgnoreSchema);
        String xmlString = sw.ToString();
        xw.Close();
        sw.Close();
        xmlDoc.LoadXml(xmlString);
        // Serializing the document element keeps its name as the top-level JSON key, so a DataSet
        // named NewDataSet yields {"NewDataSet":{...}}.
        return JsonConvert.SerializeXmlNode(xmlDoc.DocumentElement);
    }

    private String getJsonFromXML(T xmlDoc)
    {
        JavaScriptSerializer js = new JavaScriptSerializer();
        XmlDocument _xdoc = (XmlDocument)(Object)Convert.ChangeType(xmlDoc, typeof(XmlDocument));
        // As with DataSet, the root element name becomes the single top-level key, so
        // <items><stat>ok</stat></items> gives {"items":{"stat":"ok"}}.
        return JsonConvert.SerializeXmlNode(_xdoc.DocumentElement);
    }
}
