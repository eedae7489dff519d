/*
 * Holds agent settings; the constructor defaults both uids to the machine name with local
 * prefixes, turns on service mode and sets Info logging.
 */
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes
{
    public class ProcessConfig
    {
        public ProcessConfig()
        {
            AgentUid      = "local-agent://" + System.Environment.MachineName;
            ServiceUid    = "local://" + System.Environment.MachineName;
            ServiceMode   = true;
            LoggingLevel  = LogLevel.Info;
        }
        public string  AgentUid     { get; set; }
        public LogLevel LoggingLevel { get; set; }
        public bool    ServiceMode  { get; set; }
        public string  ServiceUid   { get; set; }
    }
}
