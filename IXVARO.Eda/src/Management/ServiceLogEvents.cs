/*
 * Event types and numbered event ids for service logging; ServiceLogEventTypes takes its values
 * from EventLogEntryType, so each member casts directly to that type.
 */
using System.Diagnostics;

namespace IXVARO.Eda.Management
{
    public enum ServiceLogEventTypes
    {
        Information = EventLogEntryType.Information,
        Error = EventLogEntryType.Error,
        Warning = EventLogEntryType.Warning
    }

    public enum ServiceLogEvents
    {
        /// <summary>
        /// Every id is set explicitly, 1 to 28 with no gaps, so reordering members keeps their
        /// numbers; the next free id is 29.
        /// </summary>
        RuntimeFailure = 1,
        InitializationFailure = 2,
        ServiceOnline = 3,
        ServiceOffline = 4,
        ServiceConfigurationChange = 5,
        ServiceTimeout = 6,
        NoWorkInCase = 7,
        CaseConnectionFailure = 8,
        CaseBlackListed = 9,
        AgentStarted = 10,
        AgentStartupFailure = 11,
        AgentAbort = 12,
        AgentTerminated = 13,
        UnkownExitCode = 14,
        AgentKillRequested = 15,
        AgentKilledByService = 16,
        AgentCancel = 17,
        AgentComplete = 18,
        Maintenance = 19,
        MaintenanceError = 20,

        //Licensing events
        LicenseServerConnectionEstablished = 21,
        /// <summary>
        /// The licensing events hold ids 21 to 23.
        /// </summary>
        LicenseServerConnectionFailed = 22,
        LicenseServerConnectionLost = 23,

        VersionRequirementNotMet = 24,

        CaseMigrationsRequired = 25,

        ProgramUpdateRequired = 26,

        WorkPaused = 27,

        WorkResumed = 28
    }
}
