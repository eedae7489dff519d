/*
 * Builds one HTTP call to the EMS service from a relative path, parameters, a session token and a
 * method name, then turns the reply into T. The constructor checks the method and reads the base
 * paths and the SSL choice from app settings. Each processRequest overload picks httpGet,
 * httpPost, httpPut or httpDelete by method name and hands the response to XMLFormatClass<T> for
 * conversion. The overloads differ in how failures surface: default(T), an error string with an
 * out result, or whatever the formatter makes of the reply. XMLFormatClass reads the X-RE-Persist
 * and X-RE-Ref names from here to find them in replies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Configuration;

	internal partial class HTTPSession<T>
	{
		internal const string RePersistCooke = "X-RE-Persist";
        internal const string ReHeader = "X-RE-Ref";
        private string Uri;
		private string httpMethod;

		private Dictionary<string, string> requestParameters = null;

		private bool useSSL;

		private EMSToken token;

		private string httpPath;

		private string httpsPath;

		public HTTPSession(string Uri, Dictionary<string, string> requestParameters, EMSToken token, string httpMethod, bool useSSL)
		{
			System.Net.ServicePointManager.Expect100Continue = false;
			// The comparison is case-sensitive, so only exact upper-case names pass and "get"
			// throws here, even though GetResponse compares case-insensitively.
			if (!httpMethod.Equals("GET") && !httpMethod.Equals("POST") && !httpMethod.Equals("PUT") && !httpMethod.Equals("DELETE"))
			{
				throw new Exception("Invalid HttpMethod. Valid values are GET or POST or PUT or DELETE");
			}
			this.httpMethod = httpMethod;
			// This must run before the useSSL check below, since it throws when that key is
			// absent; otherwise Equals would be called on null.
			this.initializeHttpParameters();
			bool flag = false;
			// The useSSL argument is not read here; the SSL choice comes only from this setting,
			// so "TRUE" and "true" both select the https path.
			if (System.Configuration.ConfigurationSettings.AppSettings["useSSL"].Equals("true", System.StringComparison.OrdinalIgnoreCase))
			{
				flag = true;
			}
			this.Uri = Uri;
			this.token = token;
			this.requestParameters = requestParameters;
			this.useSSL = flag;
		}

		public T processRequest()
		{
			HttpWebResponse response = GetResponse();
			if (response.StatusCode == HttpStatusCode.BadRequest)
			{
				using (Stream str = response.GetResponseStream())
				{
					using (var reader = new StreamReader(str))
					{
						// The error body is read to the end and then discarded before default(T)
						// is returned.
						reader.ReadToEnd();
						return default(T);
					}
				}
			}
			else
			{
				XMLFormatClass<T> formatter = new XMLFormatClass<T>();
				return formatter.formatResponse(response, token);
			}
		}

		private HttpWebResponse GetResponse()
		{
			if (httpMethod.Equals("GET", StringComparison.OrdinalIgnoreCase))
			{
				return httpGet();
			}
			else if (httpMethod.Equals("DELETE", StringComparison.OrdinalIgnoreCase))
			{
				return httpDelete(null);
			}
			else if (httpMethod.Equals("PUT", StringComparison.OrdinalIgnoreCase))
			{
				return httpPut(null);
			}
			else
			{
				return httpPost(null);
			}
		}

		/// <summary>
		/// Returns "OK" with result filled on success; otherwise it returns error text and sets
		/// result to default(T).
		/// </summary>
		public string processRequest(out T result)
		{

			string resultXMLString = "";

			HttpWebResponse response;

			if (httpMethod.ToUpper().Equals("GET"))
				response = httpGet();
			else if (httpMethod.ToUpper().Equals("DELETE"))
			{
				response = httpDelete(null);

				// A 204 reply has no body, so the result is built from the fixed string "DELETED".
				if (response.StatusCode == HttpStatusCode.NoContent)
				{
					XMLFormatClass<T> formatter = new XMLFormatClass<T>();
					result = formatter.formatResponse("DELETED");
					return "OK";
				}
			}
			else if (httpMethod.ToUpper().Equals("PUT"))
			{
				response = httpPut(null);

				// A 201 reply carries the new resource's address in the Location header, and that
				// address becomes the result.
				if (response.StatusCode == HttpStatusCode.Created)
				{
					XMLFormatClass<T> formatter = new XMLFormatClass<T>();
					result = formatter.formatResponse(response.Headers.Get("Location"));
					response.Close();
					return "OK";
				}
			}
			else
				response = httpPost(null);

			// Handle failure responses (bad request and not found)
			if(response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.NotFound)
			{
				using (Stream str = response.GetResponseStream())
				{
					using (var reader = new StreamReader(str))
					{
						result = default(T);
						// A missing errorCode header concatenates as empty text, giving for
						// example ", body text".
						return response.Headers.Get("errorCode") + ", " + reader.ReadToEnd();
					} 
				}
			}

			// No error, handle normal response processing
			try
			{
				using (Stream str = response.GetResponseStream())
				{
					using (var reader = new StreamReader(str))
					{
						resultXMLString = reader.ReadToEnd();
					}
				}

				XMLFormatClass<T> formatter = new XMLFormatClass<T>();
				result = formatter.formatResponse(resultXMLString);
				return "OK";
			}
			catch (Exception e)
			{
				result = default(T);

				// Do not report error on success code (should have been handled above, but adding redundant check just in case)
				if(response.StatusCode == HttpStatusCode.OK) {
					// When a 200 reply cannot be formatted into T, the raw body text is returned
					// in place of an error message.
					return resultXMLString;
				}

				return e.Message.ToString();
			}
		}

		public T processRequest(string xml)
		{

			HttpWebResponse response;

			// Any method other than GET or PUT, including DELETE, posts the xml body.
			if (httpMethod.ToUpper().Equals("GET"))
				response = httpGet();
			else if(httpMethod.ToUpper().Equals("PUT"))
				response = httpPut(xml);
			else
				response = httpPost(xml);


			XMLFormatClass<T> formatter = new XMLFormatClass<T>();

			return formatter.formatResponse(response, token);
		}

		private StringBuilder buildQueryParameters()
		{
			var queryparams = new StringBuilder();
			if (requestParameters != null)
			{
				foreach (var keyValue in requestParameters)
				{
					if (queryparams.Length > 0)
					{
						queryparams.Append("&");
					}
					// Only values are URL-encoded and keys go in as given, so {a:"x y", b:"1"}
					// gives "a=x+y&b=1".
					queryparams = queryparams.AppendFormat("{0}={1}",
											  keyValue.Key,
											  HttpUtility.UrlEncode(keyValue.Value));
				}
			}
			// When requestParameters is null this is an empty builder.
			return queryparams;
		}

		private void initializeHttpParameters()
		{
			string useSSLString = System.Configuration.ConfigurationSettings.AppSettings["useSSL"];
			if (useSSLString == null)
			{
				throw new Exception("useSSL key not found in config file");
			}

			httpPath = System.Configuration.ConfigurationSettings.AppSettings["httpPath"];
			if (httpPath == null)
			{
				throw new Exception("httpPath for EMS not defined in config file");
			}

			if (useSSLString.ToUpper().Equals("TRUE"))
			{
				httpsPath = System.Configuration.ConfigurationSettings.AppSettings["httpsPath"];
				if (httpsPath == null)
				{
					throw new Exception("httpsPath for EMS not defined in config file");
				}
			}
			else
			{
				httpsPath = httpPath;
			}
		}

		private string getCompleteURI()
		{
			// The base path and Uri are joined with no separator; when SSL is off in config, both
			// paths hold the same value.
			if (this.useSSL)
				return httpsPath + this.Uri;
			else
				return httpPath + this.Uri;
		}

		private void SetAuthCookies(HttpWebRequest httpRequest, EMSToken emsToken)
		{
			if(emsToken != null && emsToken.SessionId != null)
			{
				httpRequest.CookieContainer = new CookieContainer();
				// The session id is sent as a JSESSIONID cookie, and resultSet is read below
				// without a null check, so it must be set whenever SessionId is.
				httpRequest.CookieContainer.Add( httpRequest.RequestUri, new Cookie("JSESSIONID", token.SessionId) );

				// The persist cookie is added only when its entry exists and is non-null.
				if(emsToken.resultSet.ContainsKey(RePersistCooke) && emsToken.resultSet[RePersistCooke] != null) {
					String persistToken = emsToken.resultSet[RePersistCooke].ToString();
					httpRequest.CookieContainer.Add( httpRequest.RequestUri, new Cookie(RePersistCooke, persistToken) );
				}

				// X-RE-Ref goes out as a request header, not as a cookie.
				if(emsToken.resultSet.ContainsKey(ReHeader)) {
					httpRequest.Headers.Add(ReHeader, emsToken.resultSet[ReHeader].ToString());
				}
			}
		}

		private static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
		{
			// Accept the certificate only when it has no policy errors
			return policyErrors == System.Net.Security.SslPolicyErrors.None;
		}

		private static byte[] ReadStream(Stream responseStream)
		{
			// The stream is copied into memory in chunks of 0x8000 (32768) bytes until Read
			// returns 0, and then the whole body is returned as one array, so this first
			// allocation is replaced on normal completion.
			byte[] retBytes = new byte[0x8000];
			byte[] buffer = new byte[0x8000];
			using (MemoryStream stream3 = new MemoryStream())
			{
				bool allDataRead = false;
				while (!allDataRead)
				{
					int count = responseStream.Read(buffer, 0, buffer.Length);
					if (count > 0)
					{
						stream3.Write(buffer, 0, count);
					}
					else
					{
						retBytes = stream3.ToArray();
						allDataRead = true;
					}
				}
			}
			return retBytes;
		}

    }
