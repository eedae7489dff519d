using System;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.Eda;
using IXVARO.Eda.Config;
using IXVARO.Eda.Management;
using IXVARO.Eda.Processes;
using IXVARO.Eda.Roots;
using IXVARO.Eda.Services.Licensing;
using IXVARO.EdaData;

namespace IXVARO.EdaAgent
{
    /// <summary>
    /// The engine's agent: runs one activity of one case and exits with the AgentExitCodes value.
    ///   IXVARO.EdaAgent.exe "management connection string" case-uuid-or-name activity [agent-uid] [--service]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The process exit code is the AgentExitCodes value cast to int.
        /// </summary>
        public static int Main(string[] args)
        {
            return (int)Run(args, Console.Out);
        }

        public static AgentExitCodes Run(string[] args, System.IO.TextWriter output)
        {
            if (args.Length < 3)
            {
                output.WriteLine("Usage: IXVARO.EdaAgent \"<management connection string>\" <case uuid or name> <activity> [agent uid] [--service]");
                return AgentExitCodes.Failed;
            }

            // IsDefined is needed because TryParse accepts numeric text such as "99" and yields an
            // undefined value.
            if (!Enum.TryParse(args[2], true, out Activities activity) || !Enum.IsDefined(typeof(Activities), activity))
            {
                output.WriteLine($"Unknown activity '{args[2]}'.");
                return AgentExitCodes.Failed;
            }

            // The fourth argument is taken as the agent uid only if it is not an option, so
            // "--service" in that place gets a new GUID. "--service" is recognized in any
            // position, ignoring case.
            var config = new ProcessConfig
            {
                AgentUid = args.Length > 3 && !args[3].StartsWith("--") ? args[3] : Guid.NewGuid().ToString(),
                ServiceMode = Array.Exists(args, a => string.Equals(a, "--service", StringComparison.OrdinalIgnoreCase))
            };

            // Argument errors above are reported before logging is initialized, so they appear
            // only on the output writer.
            try
            {
                var root = new EarlyDataAnalyzerRoot();
                root.InitializeLogging();
                Log.Info($"Agent {config.AgentUid} starting {activity} for case {args[1]}");

                var environment = root.ConnectToEdaEnvironment(DbConnector.Parse(args[0]));
                // The uuid lookup runs first, so a case whose name equals another case's uuid is
                // found only by that uuid.
                var listing = environment.CaseListings.GetCaseListingByUuid(args[1])
                              ?? environment.CaseListings.GetCaseListingByName(args[1]);
                if (listing == null)
                {
                    output.WriteLine($"No case '{args[1]}' in the environment.");
                    return AgentExitCodes.Failed;
                }

                var edaCase = environment.Management.OpenCase(listing.GetDbConnector(), listing.HomeDir);
                var licenseProcess = activity.GetLicenseProcess(edaCase.Properties);
                // Licensing is declared first, so it is disposed after the process.
                // Deauthorization runs in the finally even when StartProcess throws.
                using (var licensing = AuthorizeProcess(licenseProcess, environment.SharedProperties.LicenseServer))
                using (var process = ProcessFactory.CreateProcess(activity, edaCase, config))
                {
                    try
                    {
                        process.StartProcess();
                    }
                    finally
                    {
                        if (licenseProcess != LicenseProcess.None)
                            licensing.DeAuthorizeProcess(licenseProcess);
                    }
                    // Cancelled is read only after StartProcess returns normally.
                    return process.Cancelled ? AgentExitCodes.Cancelled : AgentExitCodes.Completed;
                }
            }
            catch (EdaProcessAbortException ex)
            {
                // An abort is reported with its own exit code, separate from Failed.
                output.WriteLine("Aborted: " + ex.Message);
                Log.Error(ex);
                return AgentExitCodes.Aborted;
            }
            catch (Exception ex)
            {
                output.WriteLine("Failed: " + ex.ToLogMessage());
                Log.Error(ex);
                return AgentExitCodes.Failed;
            }
        }

        /// <summary>
        /// Connects the licensing service with the environment's licence configuration and checks
        /// out the activity's licence process; a process of None needs no licence. A refusal throws.
        /// </summary>
        public static ILicensingService AuthorizeProcess(LicenseProcess licenseProcess, string licenseServer)
        {
            // A service is returned even for None, so the caller always has something to dispose.
            // In that case it is never connected.
            var licensing = LicensingServiceFactory.CreateLicensingService();
            if (licenseProcess != LicenseProcess.None)
            {
                licensing.Connect(new LicensingConfiguration
                {
                    TemporarySerial = new TemporaryLicenseConfiguration().TemporaryLicenseSerial,
                    LicenseServer = licenseServer
                });
                licensing.AuthorizeProcess(licenseProcess);
            }
            return licensing;
        }
    }
}
