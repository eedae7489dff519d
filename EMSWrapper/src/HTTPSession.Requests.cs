using System;
using System.IO;
using System.Net;
using System.Text;
using EMSWrapper;

	/// <summary>
	/// The sending half of HTTPSession: builds the request for the service and hands back its
	/// reply, error statuses included, for processRequest to read.
	/// </summary>
	internal partial class HTTPSession<T>
	{
		private HttpWebResponse httpGet()
		{
			string uri = getCompleteURI();
			StringBuilder queryparams = buildQueryParameters();
			if (queryparams.Length > 0)
			{
				uri += "?" + queryparams;
			}
			HttpWebRequest httpRequest = createRequest(uri, "GET");
			return httpRequest.GetResponseWithoutException();
		}

		private HttpWebResponse httpPost(string xml)
		{
			return sendRequest("POST", xml);
		}

		private HttpWebResponse httpPut(string xml)
		{
			return sendRequest("PUT", xml);
		}

		private HttpWebResponse httpDelete(string xml)
		{
			return sendRequest("DELETE", xml);
		}

		/// <summary>
		/// Without a document the parameters are sent as a form body; with one, the document is
		/// the body and the parameters go in the query string.
		/// </summary>
		private HttpWebResponse sendRequest(string method, string xml)
		{
			string uri = getCompleteURI();
			string queryparams = buildQueryParameters().ToString();
			byte[] body;
			string contentType;
			if (xml == null)
			{
				body = Encoding.UTF8.GetBytes(queryparams);
				contentType = "application/x-www-form-urlencoded";
			}
			else
			{
				if (queryparams.Length > 0)
				{
					uri += "?" + queryparams;
				}
				body = Encoding.UTF8.GetBytes(xml);
				contentType = "application/xml";
			}
			HttpWebRequest httpRequest = createRequest(uri, method);
			httpRequest.ContentType = contentType;
			httpRequest.ContentLength = body.Length;
			using (Stream requestStream = httpRequest.GetRequestStream())
			{
				requestStream.Write(body, 0, body.Length);
			}
			return httpRequest.GetResponseWithoutException();
		}

		private HttpWebRequest createRequest(string uri, string method)
		{
			HttpWebRequest httpRequest = RequestFactory.CreateWebRequest(uri);
			httpRequest.Method = method;
			if (useSSL)
			{
				httpRequest.ServerCertificateValidationCallback = ValidateRemoteCertificate;
			}
			SetAuthCookies(httpRequest, token);
			return httpRequest;
		}
	}
