namespace IXVARO.Licensing.Sentinel.Ems
{
    using System.Net;
    using System.Xml.Linq;
    using Parsers;

    /// <summary>
    /// Represents a response from an Ems server.
    /// </summary>
    internal sealed record EmsResponse
    {
        private XDocument responseDocument;
        private HttpStatusCode statusCode;

        /// <summary>
        /// Gets the error response from the Ems server.
        /// </summary>         
        public ErrorResponse ErrorResponse => new EmsResponseReader().GetErrorResponse(this.ResponseDocument);        

        /// <summary>
        /// Gets or sets the XDocument representation of the response.
        /// </summary>
        public XDocument ResponseDocument
        {
            get => this.responseDocument;
            set => this.responseDocument = value;
        }

        /// <summary>
        /// Gets or sets the status of the response.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get => this.statusCode;
            set => this.statusCode = value;
        }
    }

    /// <summary>
    /// Represents an error response.
    /// </summary>
    internal sealed record ErrorResponse
    {
        /// <summary>
        /// Zero is the default, both for a new instance and for the fallback the reader returns
        /// when parsing fails.
        /// </summary>
        private int errorCode;
        private string description;

        /// <summary>
        /// Gets or sets the error code that describes this response.
        /// </summary>
        public int ErrorCode
        {
            get => this.errorCode;
            set => this.errorCode = value;
        }

        /// <summary>
        /// Gets or sets the description descrbing the error.
        /// </summary>
        public string Description
        {
            get => this.description;
            set => this.description = value;
        }        
    }
}
