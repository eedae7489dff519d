// Stand-in for Microsoft.Owin's IOwinContext, IOwinRequest, IOwinResponse and IHeaderDictionary
// (package Microsoft.Owin). Here they are filled from an HttpListenerContext by the self-host in
// Microsoft.Owin.Hosting: the request body is the listener's input stream, the response body a
// buffer that the host writes out once the pipeline has finished.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.Owin
{
    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
        /// <summary>The values of the header joined with commas, or null when it is absent.</summary>
        string Get(string key);

        void Set(string key, string value);
    }

    public class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
    {
        public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase) { }

        public string Get(string key) => TryGetValue(key, out var values) ? string.Join(",", values) : null;

        public void Set(string key, string value) => this[key] = new[] { value };
    }

    public interface IOwinRequest
    {
        string Method { get; }
        Uri Uri { get; }
        string Path { get; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; }
        bool IsLocal { get; }
        CancellationToken CallCancelled { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; }
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
    }

    public class OwinRequest : IOwinRequest
    {
        public string Method { get; set; }
        public Uri Uri { get; set; }
        public string Path => Uri.AbsolutePath;
        public IHeaderDictionary Headers { get; } = new HeaderDictionary();
        public Stream Body { get; set; } = Stream.Null;
        public bool IsLocal { get; set; }
        public CancellationToken CallCancelled { get; set; }
    }

    public class OwinResponse : IOwinResponse
    {
        public int StatusCode { get; set; } = 200;
        public string ReasonPhrase { get; set; }
        public IHeaderDictionary Headers { get; } = new HeaderDictionary();
        public Stream Body { get; } = new MemoryStream();
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(OwinRequest request)
        {
            Request = request;
        }

        public IOwinRequest Request { get; }
        public IOwinResponse Response { get; } = new OwinResponse();
    }
}
