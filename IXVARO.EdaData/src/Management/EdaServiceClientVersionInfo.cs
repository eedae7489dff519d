/*
 * Agent and service version strings that EdaServiceClient stores as XML. The constructor sets both
 * to empty, so a new instance holds empty strings, not null.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("Agent:{AgentVersion, nq}, Service:{ServiceVersion, nq}")]
    public class EdaServiceClientVersionInfo
    {
        public EdaServiceClientVersionInfo()
        {
            ServiceVersion = "";
            AgentVersion = "";
        }

        public string AgentVersion {get; set;}
        
        public string ServiceVersion { get; set; }
    }
}
