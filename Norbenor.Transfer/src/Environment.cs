using System;
using System.Diagnostics;
using System.IO;

namespace Norbenor.Transfer
{

    /// <summary>
    /// Static class state shared by the whole process: the ascp path is discovered once when the
    /// type is first used, and the port file path and management port are cached after first
    /// computation.
    /// </summary>
    public class Environment
    {
        /// <summary>
        /// Runs in the static initializer, so a failure in discovery (for example a missing parent
        /// directory) surfaces as a type initialization error on first use of this class.
        /// </summary>
        private static String faspScpPathDiscovered = findAscp();
        private static String faspScpPathProvided = "";

        private static String portFilePath = "";
        private static int mgmt_port = 0;

        /// <summary>
        /// Return the path to the ascp process, if one has been provided,
        /// this will take precedence over the discovered ascp.
        /// </summary>
        /// <returns></returns>
        public static String getFaspScpPath()
        {
            // An explicitly provided path wins; the discovered value is only a fallback and may be
            // an empty string when nothing was found.
            if (faspScpPathProvided.Length > 0)
                return faspScpPathProvided;
            else
                return faspScpPathDiscovered;
        }

        /// <summary>
        /// Find the ascp executable by first checking the syspath, if that fails
        /// look around in the vicinity of the executing "manager".
        /// </summary>
        /// <returns></returns>
        private static String findAscp()
        {
            // Search order is PATH first, then the directory of the running process, its
            // subdirectories, its parent and the parent's subdirectories.
            String ascpName = "ascp.exe";

            Process thisProcess = Process.GetCurrentProcess();
            String ascpDir = Path.GetDirectoryName(thisProcess.MainModule.FileName);

            // global sys path
            String sysPathAscp = searchSysPath(ascpName);
            if (sysPathAscp != null && sysPathAscp.Length > 0)
                return sysPathAscp;

            // vicinity search
            String aroundAscp = searchAround(ascpDir, ascpName);
            if (aroundAscp != null && aroundAscp.Length > 0)
                return aroundAscp;

            // nothing found
            return "";
        }
        /// <summary>
        /// Returns the full path of the executable when it exists in the given directory, or null;
        /// malformed PATH entries are logged and treated as not found.
        /// </summary>
        private static String FindInPath(String pathName, String ascp)
        {
            try
            {
                String dirName = Path.GetFullPath(pathName);
                if (dirName != null)
                {
                    String localPath = Path.Combine(pathName, ascp);
                    if (File.Exists(localPath))
                    {
                        return localPath;
                    }
                }
            }

            catch (Exception e)
            {
                Logger.Log(TraceEventType.Warning, "Error combining [" + pathName + "] and [" + ascp + "] : " + e.Message);
            }

            return null;
        }
        private static String searchSysPath(String ascpName)
        {
            // Assumes PATH is set; an unset variable would throw here during static
            // initialization.
            String[] pathArray = System.Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator);

            foreach (String path in pathArray)
            {
                String ascpPath = FindInPath(path, ascpName);
                if (ascpPath != null)
                    return ascpPath;
            }

            return null;
        }
        private static String searchAround(String sDir, String ascpName)
        {
            String ascp = FindInPath(sDir, ascpName);
            if (ascp != null)
            {
                return ascp;
            }
            // Only one level of subdirectories is searched, and the first match in enumeration
            // order wins.
            foreach (String d in Directory.GetDirectories(sDir))
            {
                ascp = FindInPath(d, ascpName);
                if (ascp != null)
                {
                    return ascp;
                }
            }

            // Throws if the process directory is a root, since GetParent returns null there.
            String dir = Directory.GetParent(sDir).ToString();

            ascp = FindInPath(dir, ascpName);
            if (ascp != null)
            {
                return ascp;
            }
            foreach (String d in Directory.GetDirectories(dir))
            {
                ascp = FindInPath(d, ascpName);
                if (ascp != null)
                {
                    return ascp;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the path of the port file that should exist after the FM has
        /// started listen for session requests FROM ascp AT.
        /// </summary>
        /// <returns></returns>
        public static String getPortFilePath()
        {
            // Cached after the first call, so later changes to the ascp path do not move the port
            // file.
            if (portFilePath.Length > 0)
                return portFilePath;

            // this is what ascp expects, per the protool/external spec
            Process thisProcess = Process.GetCurrentProcess();
            // File name is process name, user name and process id, for example
            // "app.alice.4120.optport", so concurrent processes and users never share a port file.
            String portFileName = thisProcess.ProcessName + "."
                        + System.Environment.UserName + "." + thisProcess.Id + ".optport";

            // Combining onto the executable path makes the first ".." step over the file name
            // itself, so the result is two directory levels above the folder containing ascp.exe,
            // then var\run\norbenor.
            String baseDir = Path.Combine(getFaspScpPath(), "..\\..\\var\\run\\norbenor");
            baseDir = Path.Combine(baseDir, portFileName);
            baseDir = Path.GetFullPath(baseDir);

            portFilePath = baseDir;
            return portFilePath;
        }

        /// <summary>
        /// Provide a path to the "ascp" process.
        /// </summary>
        /// <param name="faspScpPath"></param>
        public static void setFaspScpPath(String faspScpPath)
        {
            faspScpPathProvided = faspScpPath;
        }

        public static void setManagementPort( int mgmtPort )
        {
            mgmt_port = mgmtPort;
        }

        public static int getManagementPort()
        {
            return mgmt_port;
        }

    }
}
