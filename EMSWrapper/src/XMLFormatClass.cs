using System;
using System.Data;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Xml;
using Newtonsoft.Json;
using System.Linq;

	internal class XMLFormatClass<T>
	{
		/// <summary>
		/// The branch is chosen by the simple type name, so any T whose name is not STRING or
		/// DATASET is built as an XmlDocument, and the cast throws unless T can hold one.
		/// </summary>
		public T formatResponse(HttpWebResponse httpResponse, EMSToken token)
		{
			String responseType = typeof (T).Name.ToUpper();
			if (responseType.Equals("STRING"))
			{
				return (T) getResponseTextFromResponse(httpResponse);
			}
			else if (responseType.Equals("DATASET"))
			{
				return (T) getDataSetFromResponse(httpResponse);
			}
            else if (responseType.Equals("XMLDOCUMENT") )
            {
                return (T) getXMLFromResponse(httpResponse, token);
            }
            else
            {
                return (T)getXMLFromResponse(httpResponse, token);
			}
		}

		public T formatResponse(String httpResponseString)
		{
			String responseType = typeof (T).Name.ToUpper();
			if (responseType.Equals("STRING"))
			{
				return (T)getResponseTextFromResponse(httpResponseString);
			}
			else if (responseType.Equals("DATASET"))
			{
				return (T)getDataSetFromResponse(httpResponseString);
			}
			else if (responseType.Equals("XMLDOCUMENT"))
			{
				return (T)getXMLFromResponse(httpResponseString);
			}
            else
			{
                return (T)getXMLFromResponse(httpResponseString);
			}
		}

        /// <summary>
        /// Dictionary types are matched by substring, so generic names like "Dictionary`2" qualify.
        /// Unknown types give "".
        /// </summary>
        public string getJsonString(T obj)
        {
			String objtype = typeof (T).Name.ToUpper();
			if (objtype.IndexOf("DICTIONARY") > -1)
			{
				return getJsonFromDictionary(obj);
			}
			else if (objtype.Equals("STRING"))
			{
				return obj.ToString();
			}
			else if (objtype.Equals("DATASET"))
			{
				return getJsonFromDataSet(obj);
			}
			else if (objtype.Equals("XMLDOCUMENT"))
			{
				return getJsonFromXML(obj);
			}
            return "";
        }

		/// <summary>
		/// Splitting Set-Cookie on commas also splits cookie dates like "Expires=Thu, 01 ...", but
		/// the X-RE-Persist entry is still found by its prefix. The cookieName argument is not
		/// used.
		/// </summary>
		private Cookie GetCookieCollection(WebResponse httpWebResponse, string cookieName)
		{
			var setCookie = httpWebResponse.Headers["Set-Cookie"];
			if (setCookie == null) return null;
			var token = setCookie.Split(',')
						.FirstOrDefault(s => s.StartsWith(HTTPSession<T>.RePersistCooke,
						StringComparison.InvariantCultureIgnoreCase));
			if (token == null) return null;
			var pairs = token.Split(';').First(s => s.StartsWith(HTTPSession<T>.RePersistCooke,
				StringComparison.InvariantCultureIgnoreCase)).Split(new[] { '=' }, 2);
			// The value is split at the first '=' only, so values containing '=' stay intact.
			return new Cookie(pairs[0], pairs[1]);
		}

		// Parses a dataset out of the response.  Supports json and xml.
		private Object getDataSetFromResponse(WebResponse httpResponse)
		{
			XmlDocument xmlDocument;
			// Content type is matched by substring, so "application/json; charset=utf-8" counts as
			// JSON.
			if (httpResponse.ContentType.Contains("json"))
			{
				xmlDocument = (XmlDocument) getXMLFromJson(httpResponse);
			}
			else
			{
				String responseText = (String) getResponseTextFromResponse(httpResponse);
				xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(responseText);
			}
			var xmlNodeReader = new XmlNodeReader(xmlDocument);
			var dataSet = new DataSet();
			dataSet.ReadXml(xmlNodeReader);
            return dataSet;

		}

		// Parses a dataset out of an xml response string.
		private Object getDataSetFromResponse(String httpResponsestring)
		{
			var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(httpResponsestring);
			var xmlNodeReader = new XmlNodeReader(xmlDocument);
			var dataSet = new DataSet();
			dataSet.ReadXml(xmlNodeReader);
			return dataSet;


		}


        // Parses a dictionary out of the response.  Supports json and xml.
        private Object getDictionaryObjectFromResponse(WebResponse httpResponse)
        {
            XmlDocument xmlDocument;
            if (httpResponse.ContentType.Contains("json"))
            {
                xmlDocument = (XmlDocument)getXMLFromJson(httpResponse);
            }
            else
            {
                String responseText = (String)getResponseTextFromResponse(httpResponse);
                xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(responseText);
            }
            var serializer = new JavaScriptSerializer();
            String jsonString = JsonConvert.SerializeXmlNode(xmlDocument.DocumentElement);
            return serializer.Deserialize<T>(jsonString);

        }

		// converts dataSet as json string
		private string getJsonFromDataSet(T ds)
		{
			// Convert dataset to xml, then load it into an XmlDocument object and convert it to JSON
			var serializer = new JavaScriptSerializer();

			var dataSet = (DataSet) Convert.ChangeType(ds, typeof (T));

			var xmlDocument = new XmlDocument();
			var sw = new StringWriter();
			var xtw = new XmlTextWriter(sw);

			dataSet.WriteXml(xtw, XmlWriteMode.IgnoreSchema);
			string xml = sw.ToString();
			xtw.Close();
			sw.Close();
			xmlDocument.LoadXml(xml);
			var jsonDataSet = JsonConvert.SerializeXmlNode(xmlDocument.DocumentElement);

			return jsonDataSet;
		}

		private string getJsonFromDictionary(T dicObject)
		{
			var serializer = new JavaScriptSerializer();
			string dictionary = serializer.Serialize(dicObject);
			return dictionary;
		}

		private Object getJsonFromResponse(WebResponse httpResponse)
		{
			var streamReader = new StreamReader(httpResponse.GetResponseStream());
			String responseText = streamReader.ReadToEnd();
			streamReader.Close();

			return responseText;
		}


        // Converts xml to json
        private string getJsonFromXML(T xmlDoc)
        {
            var serializer = new JavaScriptSerializer();
            //The uses the Newtonsoft.JSON.dll, which can be found on Codeplex http://json.codeplex.com/
            string jsonString = JsonConvert.SerializeXmlNode(((XmlDocument) Convert.ChangeType(xmlDoc, typeof (T))).DocumentElement);
            return jsonString;
        }

		// Gets the persist token out of the response and cookie
        private string GetPersistToken(HttpWebResponse httpResponse, EMSToken token)
        {
			// Get the x-re-Persist from the resultSet first or the httpResponse.
			if (token != null && token.resultSet != null && token.resultSet.ContainsKey(HTTPSession<T>.RePersistCooke)
				&& token.resultSet[HTTPSession<T>.RePersistCooke] != null)
			{
				return token.resultSet[HTTPSession<T>.RePersistCooke].ToString();
			}
			Cookie cookie = GetCookieCollection(httpResponse, HTTPSession<T>.RePersistCooke);
			if (cookie != null)
			{
				return cookie.Value;
			}
            return null;
        }

		// Gets the reHeader from the response.
		private string GetReHeaderToken(HttpWebResponse httpResponse, EMSToken token)
        {
			// Get the X-RE-Ref first from the resultSet or the httpResponse.
			if (token != null && token.resultSet != null && token.resultSet.ContainsKey(HTTPSession<T>.ReHeader)) {
				return token.resultSet[HTTPSession<T>.ReHeader].ToString();
			}
            if (httpResponse.Headers.AllKeys.Contains(HTTPSession<T>.ReHeader))
            {
                return httpResponse.Headers[HTTPSession<T>.ReHeader];
            }
            return null;
        }

		// Converts response to string
		private Object getResponseTextFromResponse(WebResponse httpResponse)
		{
			var streamReader = new StreamReader(httpResponse.GetResponseStream());
			String responseText = streamReader.ReadToEnd();
			streamReader.Close();

			return responseText;
		}

		// Converts response to string
		private Object getResponseTextFromResponse(String httpResponsestring)
		{
				return httpResponsestring;
		}

		// Converts response (json text string) to an xml doc by wrapping it in an items object and converting it to xml
		private Object getXMLFromJson(WebResponse httpResponse)
		{
			String responseText = (String)getJsonFromResponse(httpResponse);
			// Wrapping under "items" gives the converter one root element; an array reply also
			// gets an "items" root element holding one "items" element per entry.
			bool isArray = responseText.TrimStart().StartsWith("[");
			responseText = "{items:" + responseText + "}";

			XmlDocument json = isArray ? JsonConvert.DeserializeXmlNode(responseText, "items") : JsonConvert.DeserializeXmlNode(responseText);

			return json;
		}

		//get xml doc from http response
		private Object getXMLFromResponse(HttpWebResponse httpResponse, EMSToken token)
		{
			// JSON replies return before the session elements are added, so they never carry
			// X-RE-Persist or X-RE-Ref.
			if (httpResponse.ContentType.Contains("json"))
			{
				return getXMLFromJson(httpResponse);
			}

			var responseText = (String)getResponseTextFromResponse(httpResponse);

			var xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(responseText);

			XmlElement root = xmlDocument.DocumentElement;

			// Set the persist token as element
			if (root != null)
			{
				String persistToken = GetPersistToken(httpResponse, token);
				if (!String.IsNullOrEmpty(persistToken))
				{
					XmlElement persistTokenElement = xmlDocument.CreateElement(HTTPSession<T>.RePersistCooke);
					persistTokenElement.InnerText = persistToken;
					root.AppendChild(persistTokenElement);
				}

				String reHeader = GetReHeaderToken(httpResponse, token);
				if (!String.IsNullOrEmpty(reHeader))
				{
					XmlElement reHeaderElement = xmlDocument.CreateElement(HTTPSession<T>.ReHeader);
					reHeaderElement.InnerText = reHeader;
					root.AppendChild(reHeaderElement);
				}
			}
			return xmlDocument;
		}


		// Converts response to xml doc
		private Object getXMLFromResponse(String httpResponsestring)
		{
			var xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(httpResponsestring);
			return xmlDocument;
		}

		public XMLFormatClass()
		{
		}
	}
