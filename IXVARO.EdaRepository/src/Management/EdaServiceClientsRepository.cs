/*
 * Persists and queries rows of the EdaServiceClients table through a shared QueryExecutor, with
 * one SQL statement per method. Each call starts a fresh builder from Qex, attaches text and
 * parameters, and runs Execute. Row-returning queries and the INSERT/UPDATE OUTPUT clauses map
 * through ParseEdaServiceClient, so its column names must match every SELECT and OUTPUT list.
 * Liveness is kept by KeepAlive refreshing Running and LastUpdated, and by TimeoutRunningClients
 * clearing Running once LastUpdated has aged. Configuration changes are pushed by rewriting
 * ServiceConfig and raising ReloadConfiguration, which clients read through
 * ConfigurationReloadPending.
 */
using System;
using System.Collections.Generic;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Management;

namespace IXVARO.EdaRepository.Management;

internal sealed class EdaServiceClientsRepository : IEdaServiceClientsRepository
{
    /// <summary>
    /// Query builder source shared by all methods; the constructor sets it once and nothing
    /// replaces it.
    /// </summary>
    private readonly QueryExecutor Qex;

    internal EdaServiceClientsRepository(QueryExecutor qex)
    {
        Qex = qex;
    }
    
    public void ChangeRunningState(string uid, bool state)
    {
        // Only Running changes here; LastUpdated is left alone, so a row set to true can still be
        // cleared by TimeoutRunningClients if no KeepAlive follows.
        Qex.ReturnsNothing()
            .WithText(/*lang=T-SQL*/"""
                                    
                                    UPDATE [dbo].[EdaServiceClients] 
                                    SET [Running] = @State 
                                    WHERE [Uid] = @Uid
                                    """)
            .AddStringParameter("@Uid", uid)
            .AddBoolParameter("@State", state)
            .Execute();
    }

    public bool ConfigurationReloadPending(string uid)
    {
        // Reads the flag raised by ReloadAllConfigurations or written by
        // UpdateServiceConfiguration; in this class only UpdateServiceConfiguration can set it
        // back to false.
        return Qex.ReturnsScalar(r => r.GetBoolean(0, false))
            .WithText("SELECT [ReloadConfiguration] FROM [dbo].[EdaServiceClients] WHERE [Uid] = @uid")
            .AddStringParameter("@uid", uid)
            .Execute();
    }

    public void DeleteService(string uid)
    {
        Qex.ReturnsNothing()
            .WithText(/*lang=T-SQL*/"""DELETE FROM [dbo].[EdaServiceClients] WHERE [Uid] = @Uid""")
            .AddStringParameter("@Uid", uid)
            .Execute();
    }


    public ICollection<EdaServiceClient> GetAllServiceClients()
    {
        // Uses the same column list as GetServiceClient; ReloadAllConfigurations relies on this to
        // get each Uid with its current ServiceConfig.
        return Qex.ReturnsCollection(ParseEdaServiceClient)
            .WithText(/*lang=T-SQL*/"""
                                    
                                    SELECT [Uid], [Running], [ClientType], [ServiceState], [Versions], [LastUpdated], [ServiceConfig], [ServiceInfo], [ReloadConfiguration], [LoggedOnAs], [SuspendUntil], [MaxAgents] 
                                    FROM [dbo].[EdaServiceClients] 
                                    """)
            .Execute();
    }
    
    public int GetNumberOfRunningClients()
    {
        // Counts rows with Running = 1 whatever their LastUpdated, so stale clients are counted
        // until TimeoutRunningClients clears them.
        return Qex.ReturnsScalar<int>()
            .WithText("SELECT COUNT(*) FROM [dbo].[EdaServiceClients] WHERE [Running] = 1")
            .Execute();
    }

    public EdaServiceClient? GetServiceClient(string serviceUid)
    {
        // Same column list as GetAllServiceClients, filtered to one Uid; InitializeServiceClient
        // uses a null result here to choose INSERT over UPDATE.
        return Qex.ReturnsScalar(ParseEdaServiceClient)
            .WithText(/*lang=T-SQL*/"""
                                    
                                    SELECT [Uid], [Running], [ClientType], [ServiceState], [Versions], [LastUpdated], [ServiceConfig], [ServiceInfo], [ReloadConfiguration], [LoggedOnAs], [SuspendUntil], [MaxAgents] 
                                    FROM [dbo].[EdaServiceClients] 
                                    WHERE [Uid] = @serviceUid
                                    """)
            .AddStringParameter("@serviceUid", serviceUid)
            .Execute();
    }

    public EdaServiceClientConfig? GetServiceClientConfig(string serviceUid)
    {
        var config = Qex.ReturnsScalar<string>()
            .WithText(/*lang=T-SQL*/"""
                                    
                                    SELECT [ServiceConfig] 
                                    FROM [dbo].[EdaServiceClients]
                                    WHERE [Uid] = @serviceUid
                                    """)
            .AddStringParameter("@serviceUid", serviceUid)
            .Execute();

        // Only the ServiceConfig text is read, then wrapped in an otherwise empty EdaServiceClient
        // so the conversion goes through the same GetServiceConfig used for full rows.
        return new EdaServiceClient
        {
            ServiceConfig = config
        }.GetServiceConfig();
    }

    /// <summary>
    /// Registers a service at start-up: it loads the existing row or starts a blank one, overlays
    /// the reported state, and writes it back in one statement whose OUTPUT returns the stored row.
    /// </summary>
    public EdaServiceClient? InitializeServiceClient(string serviceUid, bool runningState, int serviceState, Version serviceVersion, Version agentVersion, string loggedOnAs, int cpuCores, ulong ramGb)
    {
        var isNew = false;
        var sClient = GetServiceClient(serviceUid);

        if (sClient is null)
        {
            isNew = true;
            // A new client carries only its Uid; the INSERT below sets MaxAgents to 0 and
            // SuspendUntil to NULL, and leaves ClientType, LastUpdated, ServiceInfo and
            // ReloadConfiguration to the table.
            sClient = new EdaServiceClient {Uid = serviceUid};
        }

        // Both versions are stored in their ToString form, e.g. a Version of 2.4.1 becomes
        // "2.4.1", and then serialized into Versions by SetServiceVersionInfo.
        var sInfo = new EdaServiceClientVersionInfo {ServiceVersion = serviceVersion.ToString(), AgentVersion = agentVersion.ToString()};
        sClient.SetServiceVersionInfo(sInfo);
        sClient.Running = runningState;
        sClient.ServiceState = serviceState;
        sClient.LoggedOnAs = loggedOnAs;

        // The existing config is read back and only CpuCores and RamGb are replaced, so other
        // settings, such as a connection string set by ReloadAllConfigurations, survive a restart.
        var config = sClient.GetServiceConfig();
        config.CpuCores = cpuCores;
        config.RamGb = ramGb;
        sClient.SetServiceConfig(config);

        // The result replaces sClient, so the caller gets the row as the database holds it,
        // including ClientType, ReloadConfiguration and MaxAgents that were not sent. The UPDATE
        // branch also stamps LastUpdated, which counts as a keep-alive.
        sClient = Qex.ReturnsScalar(ParseEdaServiceClient)
            .WithText(isNew ? /*lang=T-SQL*/"""
                                              
                                              INSERT INTO [dbo].[EdaServiceClients]
                                                     ([Uid], [Running], [ServiceState], [Versions], [ServiceConfig], [LoggedOnAs], [MaxAgents], [SuspendUntil])
                                              OUTPUT INSERTED.[Uid], INSERTED.[Running], INSERTED.[ClientType], INSERTED.[ServiceState], INSERTED.[Versions], INSERTED.[LastUpdated], INSERTED.[ServiceConfig], INSERTED.[ServiceInfo], 
                                                     INSERTED.[ReloadConfiguration], INSERTED.[LoggedOnAs], INSERTED.[SuspendUntil], INSERTED.[MaxAgents] 
                                              VALUES (@uid,  @running,  @serviceState,  @versions,  @serviceConfig,  @loggedOnAs,   0,           NULL)
                                              """ : /*lang=T-SQL*/"""
                                                                    
                                                                    UPDATE [dbo].[EdaServiceClients]
                                                                    SET [Running] = @running, [ServiceState] = @serviceState, [Versions] = @versions, [LastUpdated] = GETUTCDATE(), [ServiceConfig] = @serviceConfig, [LoggedOnAs] = @loggedOnAs
                                                                    OUTPUT INSERTED.[Uid], INSERTED.[Running], INSERTED.[ClientType], INSERTED.[ServiceState], INSERTED.[Versions], INSERTED.[LastUpdated], INSERTED.[ServiceConfig], INSERTED.[ServiceInfo], 
                                                                           INSERTED.[ReloadConfiguration], INSERTED.[LoggedOnAs], INSERTED.[SuspendUntil], INSERTED.[MaxAgents] 
                                                                    WHERE [Uid] = @uid
                                                                    """)
            .AddStringParameter("@uid", serviceUid)
            .AddBoolParameter("@running", sClient.Running)
            .AddIntParameter("@serviceState", sClient.ServiceState)
            .AddStringParameter("@versions", sClient.Versions)
            .AddStringParameter("@serviceConfig", sClient.ServiceConfig)
            .AddStringParameter("@loggedOnAs", sClient.LoggedOnAs)
            .Execute();

        return sClient;
    }

    /// <summary>
    /// Heartbeat that refreshes LastUpdated with database UTC time and sets Running back to 1, so a
    /// client marked stopped by TimeoutRunningClients is running again after its next call.
    /// </summary>
    public void KeepAlive(string uid)
    {
        Qex.ReturnsNothing()
            .WithText(/*lang=T-SQL*/"""
                                    
                                    UPDATE [dbo].[EdaServiceClients] 
                                    SET [LastUpdated] = GetUtcDate(), [Running] = 1 
                                    WHERE [Uid] = @Uid
                                    """)
            .AddStringParameter("@Uid", uid)
            .Execute();
    }

    /// <summary>
    /// Rewrites every client's ServiceConfig with the new management store connection string and
    /// raises ReloadConfiguration, all in a single UPDATE.
    /// </summary>
    public void ReloadAllConfigurations(string newManagementStoreConnectionString)
    {
        // select current Uid's and ServiceConfig rows
        var currentClients = GetAllServiceClients();

        // set the new ServiceConfig rows with the new connection string and prepare the sql code
        var assignedValuesByClient = new List<string>();
        var i = 0;
        // The builder is created before the loop so each iteration can attach its parameters; the
        // text is attached only at the end.
        var qr = Qex.ReturnsNothing();
        foreach (var client in currentClients)
        {
            // The counter keeps parameter names unique per client: two clients yield
            // "(@changeUid0, @newServiceConfig0)" and "(@changeUid1, @newServiceConfig1)".
            var cnt = i.ToString();
            var config = client.GetServiceConfig();
            config.NewManagementStoreConnectionString = newManagementStoreConnectionString;
            client.SetServiceConfig(config);
            assignedValuesByClient.Add($"(@changeUid{cnt}, @newServiceConfig{cnt})");
            qr.AddStringParameter("@changeUid" + cnt, client.Uid).AddStringParameter("@newServiceConfig" + cnt, client.ServiceConfig);
            i++;
        }

        // With no clients the VALUES list would be empty and invalid, so nothing is executed.
        if (assignedValuesByClient.Count == 0)
            return;

        // do an update with the values bound
        var jointAssignments = string.Join(", " + Environment.NewLine, assignedValuesByClient);
        // Only parameter names are spliced into the text, while the values travel as parameters.
        // The derived table is joined on Uid, so a client deleted since the read simply matches no
        // row.
        var sql = $"""
                   
                   UPDATE sc
                   SET sc.[ReloadConfiguration] = 1, sc.[ServiceConfig] = t.[NewServiceConfig]
                   FROM [dbo].[EdaServiceClients] sc
                   JOIN (
                       VALUES
                           {jointAssignments}
                   ) t ([ChangedUid], [NewServiceConfig]) ON t.[ChangedUid] = sc.[Uid]
                   """;

        qr.WithText(sql).Execute();
    }

    public bool ServiceIsRunning(string serviceUid)
    {
        // EXISTS yields exactly 1 or 0 and the comparison turns it into a bool; an unknown Uid
        // gives false.
        return Qex.ReturnsScalar<int>()
                   .WithText(/*lang=T-SQL*/"""
                                           
                                           SELECT CASE WHEN EXISTS ( 
                                               SELECT 1 
                                               FROM [dbo].[EdaServiceClients]
                                               WHERE [Uid] = @serviceUid AND [Running] = 1
                                           ) THEN 1 ELSE 0 END AS [IsRunning];
                                           """)
                   .AddStringParameter("@serviceUid", serviceUid)
                   .Execute() > 0;
    }

    /// <summary>
    /// Marks as stopped every running client whose last heartbeat is older than the window, and
    /// returns their Uids from the OUTPUT clause. With 60 seconds, a row updated 90 seconds ago is
    /// cleared, but one updated exactly 60 seconds ago is not, because the test is strictly
    /// greater.
    /// </summary>
    public IEnumerable<string> TimeoutRunningClients(int timespanInSeconds, string callingClientUid = "")
    {
        // Lets the caller exclude itself; a null or empty Uid leaves the clause out.
        var skipMeClause = string.IsNullOrEmpty(callingClientUid) ? string.Empty : "AND [Uid] <> @callingClientUid";
        var sql = $$"""
                   
                   UPDATE [dbo].[EdaServiceClients]
                   SET [Running] = 0
                   OUTPUT INSERTED.[Uid]
                   WHERE [Running] = 1 AND DATEDIFF(second, [LastUpdated], GetUtcDate()) > @timespanInSeconds {{skipMeClause}}
                   """;

        return Qex
        .ReturnsCollection<string>()
            .WithText(sql)
            .AddIntParameter("@timespanInSeconds", timespanInSeconds)
            .AddStringParameter("@callingClientUid", callingClientUid ?? string.Empty)
            .Execute();
    }

    /// <summary>
    /// Writes both ServiceConfig and ReloadConfiguration from the object, so passing false clears a
    /// pending reload flag.
    /// </summary>
    public void UpdateServiceConfiguration(EdaServiceClient serviceClient)
    {
        Qex.ReturnsNothing()
            .WithText(/*lang=T-SQL*/"""
                                    
                                    UPDATE [dbo].[EdaServiceClients]
                                    SET [ReloadConfiguration] = @reloadConfig, [ServiceConfig] = @serviceConfig
                                    WHERE [Uid] = @uid
                                    """)
            .AddStringParameter("@uid", serviceClient.Uid)
            .AddStringParameter("@serviceConfig", serviceClient.ServiceConfig)
            .AddBoolParameter("@reloadConfig", serviceClient.ReloadConfiguration)
            .Execute();
    }

    /// <summary>
    /// Reads each value by column name, so all twelve columns must appear in every SELECT and
    /// OUTPUT list that uses it; only SuspendUntil is read as nullable.
    /// </summary>
    private static EdaServiceClient ParseEdaServiceClient(System.Data.Common.DbDataReader r)
    {
        return new EdaServiceClient
        {
            Uid = r.GetString("Uid"),
            Running = r.GetBoolean("Running"),
            ClientType = r.GetInt32("ClientType"),
            ServiceState = r.GetInt32("ServiceState"),
            Versions = r.GetString("Versions"),
            LastUpdated = r.GetDateTime("LastUpdated"),
            ServiceConfig = r.GetString("ServiceConfig"),
            ServiceInfo = r.GetString("ServiceInfo"),
            ReloadConfiguration = r.GetBoolean("ReloadConfiguration"),
            LoggedOnAs = r.GetString("LoggedOnAs"),
            SuspendUntil = r.GetDateTimeNullable("SuspendUntil"),
            MaxAgents = r.GetInt32("MaxAgents")
        };
    }
}
