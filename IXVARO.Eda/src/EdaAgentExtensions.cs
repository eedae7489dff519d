/*
 * Tells whether an agent's recorded process id belongs to a running local process with the
 * expected agent name.
 */
using IXVARO.Eda.Util;
using IXVARO.EdaRepository;
using System;
using System.Diagnostics;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda {
    public static class EdaAgentExtensions {
        public static bool IsProcessRunning(this EdaAgent agent) {

            // 0 represents the local machine.
            if (agent.Pid == 0)
                return true;

            Process p;
            try {
                // GetProcessById throws ArgumentException when no process has that id, and that
                // case is reported as not running.
                p = Process.GetProcessById(agent.Pid);
            }
            catch (ArgumentException) {
                // Not on the local machine.
                return false;
            }

            if (p == null)
                return false;

            return ProcessUtil.VerifyProcessName(p.ProcessName, "Ixvaro.EdAnalyzerAgent");
        }
    }
}
