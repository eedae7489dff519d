/*
 * Checks decoded EMS replies for failure and pulls session tokens out of them, in each shape
 * JsonFormatClass can produce: dictionary, JSON string, DataSet or XmlDocument. CheckForError
 * dispatches on the runtime type name to the matching HandleError overload. That overload passes
 * on a "stat" of ok, throws EMSException carrying "desc" and "code" on fail, and throws a generic
 * Exception otherwise. The formEmsToken overloads read the session id when stat is ok and
 * otherwise return an empty string. HandleError ignores case by upper-casing the status before
 * comparing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Xml;
using System.Web.Script.Serialization;

/// <summary>
/// Static class that help in getting query parameters from web methods and also checking for error reply.
/// </summary>
internal class EMSUtil
{
    /// <summary>
    /// Compares only the simple type name, so any class named String, DataSet or XmlDocument passes
    /// and other types throw.
    /// </summary>
    public static void checkForEMSWrapperType(Type EMSWrapperType)
    {
        String EMSWrapperTypeStr = EMSWrapperType.Name.ToUpper();

        if (EMSWrapperTypeStr.Equals("STRING") || EMSWrapperTypeStr.Equals("DATASET") || EMSWrapperTypeStr.Equals("XMLDOCUMENT"))
        {
        }
        else
        {
            throw new Exception("Invalid type for Class EMSWrapper. Valid Types are Dictionary<string,object>, DataSet, String, XMLDocument.");
        }
    }

    public static void CheckForError(Object result)
    {
        // Generic types report names like "Dictionary`2", hence the substring match for
        // dictionaries; a type that matches no branch returns without any check.
        String typeStr = result.GetType().Name.ToUpper();

        if (typeStr.IndexOf("DICTIONARY") > -1)
        {
            HandleError((Dictionary<string, object>)result);
        }
        else if (typeStr.Equals("STRING"))
        {
            HandleError((String)result);
        }
        else if (typeStr.Equals("DATASET"))
        {
            HandleError((DataSet)result);
        }
        else if (typeStr.Equals("XMLDOCUMENT"))
        {
            HandleError((XmlDocument)result);
        }
    }

    /// <summary>
    /// Accepts a status line of "OK" or "code,description"; for example "E12,Bad login" throws
    /// EMSException with code "E12" and description "Bad login".
    /// </summary>
    public static void CheckForError(String status)
    {
        if (status == null)
        {
            throw new Exception("Internal error, please contact your administrator.");
        }
        else if(!status.ToUpper().Equals("OK"))
        {
            if (!status.ToUpper().Equals("OK"))
            {
                int firstIndex = status.IndexOf(',');
                // Splitting with a limit of 2 keeps any later commas inside the description.
                throw new EMSException(status.Split(new char[] { ',' }, 2)[1], 
                                        status.Substring(0, firstIndex));
            }
            else
            {
                throw new Exception("Internal error, please contact your administrator.");
            }
        }
    }

    public static void HandleError(Dictionary<string,object> p)
    {
        // A missing "stat" and any value other than ok or fail both count as an internal error.
        if(p.ContainsKey("stat") && p["stat"].ToString().ToUpper().Equals("OK")){}
        else if(p.ContainsKey("stat") && p["stat"].ToString().ToUpper().Equals("FAIL"))
        {
            throw new EMSException(p["desc"].ToString(),p["code"].ToString());
        }
        else
        {
            throw new Exception("Internal error, please contact your administrator.");
        }
    }

    public static void HandleError(String p)
    {
        JavaScriptSerializer ser = new JavaScriptSerializer();
        // Parses the JSON text with JavaScriptSerializer, then applies the dictionary rules.
        HandleError(ser.Deserialize<Dictionary<string, object>>(p));
    }

    public static void HandleError(DataSet p)
    {
        // Only the first row of the first table is examined; an empty DataSet is an internal
        // error.
        if (p.Tables.Count > 0 && p.Tables[0].Rows.Count > 0)
        {
            DataRow rowObj = p.Tables[0].Rows[0];
            if (rowObj.Table.Columns.IndexOf("stat") > -1 && rowObj["stat"].ToString().ToUpper().Equals("OK")) { }
            else if (rowObj.Table.Columns.IndexOf("stat") > -1 && rowObj["stat"].ToString().ToUpper().Equals("FAIL"))
            {
                throw new EMSException(rowObj["desc"].ToString(), rowObj["code"].ToString());
            }
            else
            {
                // A first table whose name contains "listResponse" passes without a stat column.
                if (!p.Tables[0].TableName.Contains("listResponse"))
                {
                    throw new Exception("Internal error, please contact your administrator.");
                }
            }
        }
        else
        {
            throw new Exception("Internal error, please contact your administrator.");
        }
    }

    public static void HandleError(XmlDocument xmlDoc)
    {
        if (xmlDoc == null)
        {
            throw new Exception("Internal error, please contact your administrator.");
        }
        // Takes the first element of each name anywhere in the document, regardless of nesting
        // depth.
        XmlNodeList statusNode = xmlDoc.GetElementsByTagName("stat");
        XmlNodeList code = xmlDoc.GetElementsByTagName("code");
        XmlNodeList desc = xmlDoc.GetElementsByTagName("desc");

        if (statusNode != null && statusNode.Item(0).InnerText.ToUpper().Equals("OK")) { }
        else if (statusNode != null && statusNode.Item(0).InnerText.ToUpper().Equals("FAIL"))
        {
            throw new EMSException(desc.Item(0).InnerText, code.Item(0).InnerText);
        }
        else
        {
            throw new Exception("Internal error, please contact your administrator.");
        }
    }

    public static String formEmsToken(String p)
    {
        // The match is case-sensitive on the raw text, so "<stat>ok" must appear literally.
        if (p.Contains("<stat>ok"))
        {
            // Skips the nine letters of "sessionId" plus one more character, such as the closing
            // ">" of "<sessionId>", then takes a fixed 32 characters.
            return p.Substring(p.IndexOf("sessionId") + 10, 32);
        }
        else
        {
            return "";
        }
    }

    public static String formEmsToken(DataSet p)
    {
        // Follows the same first-table, first-row rule as HandleError(DataSet); no row or a non-ok
        // stat gives an empty string.
        if (p.Tables.Count > 0 && p.Tables[0].Rows.Count > 0)
        {
            DataRow rowObj = p.Tables[0].Rows[0];
            if (rowObj.Table.Columns.IndexOf("stat") > -1 && rowObj["stat"].ToString().ToUpper().Equals("OK"))
            {
                return rowObj["SessionId"].ToString();
            }
        }
        return "";
    }

    public static string formEmsToken(XmlDocument xmlDoc)
    {
        XmlNodeList statusNode = xmlDoc.GetElementsByTagName("stat");
        // Uses the first stat and first sessionId elements in document order.
        if (statusNode != null && statusNode.Item(0).InnerText.ToUpper().Equals("OK"))
        {
            return xmlDoc.GetElementsByTagName("sessionId").Item(0).InnerText;
        }
        else
        {
            return "";
        }
    }

    public static Dictionary<string,string> createParameterList(MethodBase method)
    {
        ParameterInfo[] parameters = method.GetParameters();

        foreach (ParameterInfo pInfo in parameters)
        {
            string key = pInfo.Name; ;
            string value = Convert.ToString(pInfo);
        }
        return null;
    }

    /// <summary>
    /// For example, {4, 7, 9} with "," gives "4,7,9", and an empty array gives an empty string.
    /// </summary>
    public static String joinIntegerArray(int[] intArray, String seperator)
    {
        if (intArray.Length == 0)
        {
            return "";
        }

        string[] strs = Array.ConvertAll<int, string>(intArray, new Converter<int,string>(convertIntegerToString));
        return String.Join(seperator, strs);
    }

    private static String convertIntegerToString(int integer)
    {
        return integer.ToString();
    }
}
