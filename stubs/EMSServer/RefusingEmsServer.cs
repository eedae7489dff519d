// Stand-in for the licensing entitlement (EMS) web service that EMSWrapper calls. No such server
// can be had here, and a licence service stand-in must never grant anything, so this one listens
// on 127.0.0.1 and answers every request with the service's error reply in the form the client
// reads for that kind of endpoint:
//   *.ws   (REST API)    400 Bad Request, errorCode header, the description as the body
//   *.json (JSON calls)  401 Unauthorized, {"stat":"fail","code":...,"desc":...}
//   other  (XML calls)   401 Unauthorized, <operation><stat>fail</stat><code/><desc/></operation>
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace EMSServer
{
    public sealed class RefusingEmsServer : IDisposable
    {
        public const string ErrorCode = "LICENCE_REFUSED";
        public const string ErrorDescription = "The licence service refuses this request: no entitlement can be granted here.";

        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;

        /// <param name="prefix">Base address ending in '/', e.g. http://127.0.0.1:18080/ems/</param>
        public RefusingEmsServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>Number of requests answered so far.</summary>
        public int Requests { get; private set; }

        /// <summary>Method and path of the last request.</summary>
        public string LastRequest { get; private set; }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Refuse(context);
            }
        }

        private void Refuse(HttpListenerContext context)
        {
            using (var body = new StreamReader(context.Request.InputStream))
            {
                body.ReadToEnd();
            }
            string path = context.Request.Url.AbsolutePath;
            LastRequest = context.Request.HttpMethod + " " + path;
            Requests++;

            HttpListenerResponse response = context.Response;
            string operation = Path.GetFileNameWithoutExtension(path);
            string text;
            if (path.EndsWith(".ws", StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 400;
                response.ContentType = "text/plain";
                response.Headers.Add("errorCode", ErrorCode);
                text = ErrorDescription;
            }
            else if (path.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 401;
                response.ContentType = "application/json";
                text = "{\"stat\":\"fail\",\"code\":\"" + ErrorCode + "\",\"desc\":\"" + ErrorDescription + "\"}";
            }
            else
            {
                response.StatusCode = 401;
                response.ContentType = "text/xml";
                text = "<" + operation + "><stat>fail</stat><code>" + ErrorCode + "</code><desc>"
                    + SecurityElement.Escape(ErrorDescription) + "</desc></" + operation + ">";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
