using System;
using System.Linq;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    /// <summary>
    /// This class represents the cached query for the server (RMS) context values for the specified license.
    /// The Application context contains information required for the configuring the client for connections
    /// </summary>
    public sealed class RmsAppContextInfo : RmsApplicationContextInfoBase
    {
        public int BroadcastInterval { get; set; }

        public string ContactServer { get; set; }

        public string ContactServerList { get; set; }

        public string ControlRemoteSession { get; set; }

        public bool DefaultErrorHandler { get; set; }

        public bool EnableAutoRefresh { get; set; }

        public bool EnableExhaustiveLiveBroadcast { get; set; }

        public bool EnableLocalRenewal { get; set; }

        public string HostName { get; set; }

        public int MinimumSigningKeyIndex { get; set; }

        public int NetworkTimeOut { get; set; }

        public bool RequestGrace { get; set; }

        public int ServerPort { get; set; }

        public int TraceLevel { get; set; }

        public string VendorDefinedSharingId { get; set; }

        public string XDisplayName { get; set; }

        /// <summary>
        /// The cstr for the class which creates the context from the XML document
        /// </summary>
        /// <param name="document"></param>
        public RmsAppContextInfo(XDocument document) : base("appContext")
		{
			// Calling the virtual SetProperties from the constructor means this override runs
			// before any constructor body of a further subclass; the class is sealed, so none
			// exists.
			SetProperties(document);
		}

        /// <summary>
        /// The method sets the concret class properties from the base class and it's own.
        /// </summary>
        /// <param name="document"></param>
		protected override void SetProperties(XDocument document)
		{
			// Base values are read first so this class's properties are filled after them.
			base.SetProperties(document);

			ContactServer = GetPropertyValue(document, "contactServer");           
			// Convert.ToInt32 of a null string returns 0, so a missing numeric element becomes 0;
			// non-numeric text throws FormatException and the constructor fails.
			NetworkTimeOut = Convert.ToInt32(GetPropertyValue(document, "networkTimeOut"));            
			ControlRemoteSession = GetPropertyValue(document, "controlRemoteSession");
            // Flags stored as yes/no text are read through GetYesOrNoAsBool, not parsed as
            // booleans.
            RequestGrace = GetYesOrNoAsBool(document, "requestGrace");
            EnableLocalRenewal = GetYesOrNoAsBool(document, "enableLocalRenewal");

			HostName = GetPropertyValue(document, "hostName");
			XDisplayName = GetPropertyValue(document, "xDisplayName");
			VendorDefinedSharingId = GetPropertyValue(document, "vendorDefinedSharingId");

			// The same rule applies to traceLevel, serverPort, broadcastInterval and
			// minimumSigningKeyIndex: missing gives 0 and bad text throws.
			TraceLevel = Convert.ToInt32(GetPropertyValue(document, "traceLevel"));
			ServerPort = Convert.ToInt32(GetPropertyValue(document, "serverPort"));
			BroadcastInterval = Convert.ToInt32(GetPropertyValue(document, "broadcastInterval"));
			DefaultErrorHandler = GetYesOrNoAsBool(document, "defaultErrorHandler");
			EnableAutoRefresh = GetYesOrNoAsBool(document, "enableAutoRefresh");
			MinimumSigningKeyIndex = Convert.ToInt32(GetPropertyValue(document, "minimumSigningKeyIndex"));
			EnableExhaustiveLiveBroadcast = GetYesOrNoAsBool(document, "enableExhaustiveLiveBroadcast");
			ContactServerList = GetPropertyValue(document, "contactServerList");
		}
	}
}
