/*
 * Declares internal copies of the nullable flow-analysis attributes in
 * System.Diagnostics.CodeAnalysis, which the C# compiler recognizes by namespace and name, so this
 * assembly's code can carry nullability annotations. The rest is the shared vocabulary of the
 * transfer core: enums for permissions, item and operation status, transfer type, direction and
 * progress source, plus interfaces with no bodies. A Refit client describes the transfer-service
 * HTTP endpoints. A connector contract uses that client, and every connector call takes a transfer
 * job id, so the id used at registration is the key for tokens, job details, configuration and
 * completion reports.
 */
namespace System.Diagnostics.CodeAnalysis
{
    using System;

    /// <summary>
    /// Tells the compiler the marked method never returns normally, so null-state analysis treats
    /// code after a call to it as unreachable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    internal sealed class DoesNotReturnAttribute : Attribute { }


    /// <summary>
    /// The method stops when the argument equals ParameterValue: with [DoesNotReturnIf(false)] on a
    /// bool condition, a false argument never returns, so afterwards the compiler assumes the
    /// condition was true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    internal sealed class DoesNotReturnIfAttribute : Attribute
    {
        public DoesNotReturnIfAttribute(bool parameterValue) => ParameterValue = parameterValue;
        public bool ParameterValue { get; }
    }


    /// <summary>
    /// Allows null in the annotated location even though its declared type is non-nullable, for
    /// example an unconstrained generic T returned as default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    internal sealed class MaybeNullAttribute : Attribute { }


    /// <summary>
    /// For bool TryGet(out [MaybeNullWhen(false)] T value), the compiler treats value as possibly
    /// null only after a false return.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    internal sealed class MaybeNullWhenAttribute : Attribute
    {
        public MaybeNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;
        public bool ReturnValue { get; }
    }


    /// <summary>
    /// Member names are matched as strings, so writing them with nameof keeps them in step when a
    /// member is renamed; AllowMultiple lets several lists stack on one method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    internal sealed class MemberNotNullAttribute : Attribute
    {
        /// <summary>
        /// The single-name constructor wraps the name in a one-element array, so Members has the
        /// same shape whichever constructor is used.
        /// </summary>
        public MemberNotNullAttribute(string member) => Members = new[] { member };
        public MemberNotNullAttribute(params string[] members) => Members = members;
        public string[] Members { get; }
    }



    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    internal sealed class MemberNotNullWhenAttribute : Attribute
    {
        /// <summary>
        /// The listed members count as non-null only after the method returns ReturnValue; with
        /// true, a true result proves them set and a false result proves nothing.
        /// </summary>
        public MemberNotNullWhenAttribute(bool returnValue, string member)
        {
            ReturnValue = returnValue;
            Members = new[] { member };
        }

        public MemberNotNullWhenAttribute(bool returnValue, params string[] members)
        {
            ReturnValue = returnValue;
            Members = members;
        }

        public bool ReturnValue { get; }
        public string[] Members { get; }
    }


    /// <summary>
    /// On a parameter, the value is known to be non-null once the call returns, even if the
    /// parameter type allowed null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    internal sealed class NotNullAttribute : Attribute { }


    /// <summary>
    /// With [return: NotNullIfNotNull("s")] on string? F(string? s), a non-null argument yields a
    /// non-null result; ParameterName must match the parameter's name exactly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    internal sealed class NotNullIfNotNullAttribute : Attribute
    {
        public NotNullIfNotNullAttribute(string parameterName) => ParameterName = parameterName;
        public string ParameterName { get; }
    }

    /// <summary>
    /// Mirror of MaybeNullWhen: the parameter is non-null only after the method returns
    /// ReturnValue.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    internal sealed class NotNullWhenAttribute : Attribute
    {
        public NotNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;
        public bool ReturnValue { get; }
    }

}
namespace CallaRo.Core
{
    /// <summary>
    /// Not a [Flags] enum: the values are 0, 1 and 2, so Read | Write gives 1, which is Write
    /// rather than ReadWrite, and ReadWrite has to be chosen by name.
    /// </summary>
    internal enum Permissions
    {
        Read,
        Write,
        ReadWrite
    }
}
namespace CallaRo.Core.Backend.DTO
{
    /// <summary>
    /// Implicit values 0 to 2, so Succeeded is also the default value.
    /// </summary>
    internal enum JobItemsStatus
    {
        Succeeded,
        Failed,
        Skipped
    }
}
namespace CallaRo.Core.Backend.Requests
{
    internal enum TransferType
    {
        Local,
        Cloud
    }
}
namespace CallaRo.Core.Backend.Responses
{
    using System;

    /// <summary>
    /// Values follow declaration order from New = 0 to Fatal = 7, and New is the default value.
    /// </summary>
    internal enum OperationStatus
    {
        New,
        InProgress,
        Completed,
        Failed,
        CompletedWithWarnings,
        Cancelled,

        /// <summary>
        /// Inconclusive holds 6; deleting or reordering members would move Fatal from 7 to 6 and
        /// change the meaning of any numerically stored or serialized status. Each use raises a
        /// compiler warning.
        /// </summary>
        [Obsolete("This status was used to support Plunger's Inconclusive status. It is no longer used and should be removed.")]
        Inconclusive,
        Fatal
    }
}
namespace CallaRo.Core.Backend.Services
{
    using CallaRo.Core.Backend.Requests;
    using Refit;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// Refit adds these three headers to every request made through the client built from this
    /// interface.
    /// </summary>
    [Headers("X-CSRF-Header: .", "Authorization: Bearer", "Content-Type: application/json; charset=utf-8")]
    internal interface ITransferService
    {
        /// <summary>
        /// Each method returns IApiResponse, so a non-success status code arrives in the response
        /// object instead of being thrown, and callers must check it; Serialized bodies go through
        /// the RefitSettings content serializer.
        /// </summary>
        [Post("/transfer-service/api/v1/Transfer/CreateTransfer")]
        Task<Refit.IApiResponse> CreateTransferAsync([Body(BodySerializationMethod.Serialized)] TransferJobRequest request);

        [Post("/transfer-service/api/v2/transfer/jobs")]
        Task<Refit.IApiResponse> CreateTransferV2Async([Body(BodySerializationMethod.Serialized)] TransferJobRequestV2 request);

        /// <summary>
        /// The body comes back as a raw string, so parsing it is left to the caller.
        /// </summary>
        [Post("/transfer-service/api/v1/Transfer/GetToken")]
        Task<Refit.IApiResponse<string>> GetTokenAsync([Body(BodySerializationMethod.Serialized)] GetTokenRequest request);

        [Post("/transfer-service/api/v1/Transfer/GetJob")]
        Task<Refit.IApiResponse<string>> GetJobDetailsAsync([Body(BodySerializationMethod.Serialized)] GetJobDetailsRequest request);

        [Post("/transfer-service/api/v1/Transfer/ReportTransferCompleted")]
        Task<Refit.IApiResponse> ReportTransferCompletedAsync([Body(BodySerializationMethod.Serialized)] ReportTransferCompletedRequest request);

        /// <summary>
        /// The only GET; AliasAs binds the Guid to the {jobId} path segment instead of a body.
        /// </summary>
        [Get("/transfer-service/api/v2/transfer/jobs/{jobId}")]
        Task<Refit.IApiResponse<string>> GetJobDetailsV2Async([AliasAs("jobId")] Guid jobId);

        [Post("/transfer-service/api/v1/Transfer/GetConfiguration")]
        Task<Refit.IApiResponse<string>> GetConfigurationAsync([Body(BodySerializationMethod.Serialized)] GetConfigurationRequest request);

        [Post("/transfer-service/api/v1/Transfer/CreateThroughputCheckTransfer")]
        Task<Refit.IApiResponse> CreateThroughputCheckTransferAsync([Body(BodySerializationMethod.Serialized)] ThroughputCheckTransferJobRequest request);
    }
}
namespace CallaRo.Core.Interfaces.Backend
{
    using System;

    /// <summary>
    /// Puts path-based text file operations behind an interface, so a substitute can stand in for
    /// the file system.
    /// </summary>
    internal interface IDiskWrapper
    {
        void WriteAllText(string path, string contents);
        string ReadAllText(string path);
        bool Exists(string path);
    }
    /// <summary>
    /// Parameters are stored and read per transfer job id; T is limited to reference types.
    /// </summary>
    internal interface IGetJobItemsQueryParametersRepository<T> where T : class
    {
        void Upsert(Guid transferJobId, T parameters);
        T Get(Guid transferJobId);
    }
}
namespace CallaRo.Core.Interfaces.Backend.Connectors
{
    using CallaRo.Core.Backend.DTO;
    using CallaRo.Core.Backend.Responses;
    using CallaRo.Interfaces.Authentication;
    using Refit;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Covariant in TService, so a factory for a derived service can be used where a factory for
    /// its base is expected; refitSettings defaults to null.
    /// </summary>
    internal interface IRestServiceFactory<out TService>
    {
        public TService Create(IRelativityAuthenticationProvider relOneAuthenticationProvider,
            RefitSettings refitSettings = null);
    }
    /// <summary>
    /// Each Create call takes an authentication provider and a workspace id, and T is covariant.
    /// </summary>
    internal interface IServiceConnectorFactory<out T>
    {
        public T Create(IRelativityAuthenticationProvider relOneAuthenticationProvider, int workspaceId);
    }
    /// <summary>
    /// The registration variants differ by source (local directory, cloud source, single file) and
    /// by direction; tags are optional and default to null.
    /// </summary>
    internal interface ITransferServiceConnector
    {
        Task RegisterUploadJobAsync(
            Guid transferJobId, 
            string destinationDirectoryPath,
            Dictionary<string, string> tags = null);
        Task RegisterCloudUploadJobAsync(
            Guid transferJobId,
            string destinationDirectoryPath,
            string cloudSource,
            Dictionary<string, string> tags = null);
        Task RegisterThroughputCheckUploadJobAsync(
            Guid transferJobId,
            string destinationDirectoryPath);
        Task RegisterDownloadDirectoryJobAsync(
            Guid transferJobId, 
            string sourceDirectoryPath,
            Dictionary<string, string> tags = null);
        Task RegisterDownloadFileJobAsync(
            Guid transferJobId, 
            string sourceDirectoryPath, 
            string sourceFilename,
            Dictionary<string, string> tags = null);
        /// <summary>
        /// Permissions decides which kind of access the token is requested for.
        /// </summary>
        Task<GetTokenResult> GetTokenAsync(Guid transferJobId, Permissions permissions);
        Task ReportTransferCompletedAsync(Guid transferJobId, TransferResultDto transferResultDto);
        Task<GetJobDetailsResult> GetJobDetailsAsync(Guid transferJobId);
        Task<GetJobDetailsResultV2> GetJobDetailsV2Async(Guid transferJobId);
        Task<GetConfigurationResult> GetConfigurationAsync(Guid transferJobId);
    }
}
namespace CallaRo.Core.Interfaces.Logging
{
    using Serilog;

    internal interface IFileLoggerProvider
    {
        ILogger FileLogger { get; }
    }
}
namespace CallaRo.Core.Interfaces.Logging.Authentication
{
    using CallaRo.Core.Logging.Authentication;
    using System;
    using System.Threading.Tasks;

    internal interface ITransferServiceConfigurationProvider
    {
        Task<Configuration> GetConfigurationAsync(Guid transferJobId);
    }
}
namespace CallaRo.Core.Interfaces.ProgressReporting
{
    using CallaRo.Interfaces.ProgressReporting;
    using System.Collections.Generic;

    internal interface IProgressStepsRepository
    {
        IReadOnlyCollection<StepProgress> GetAll();
        void Upsert(StepProgress stepProgress);
    }
}
namespace CallaRo.Core.Interfaces.Telemetry
{
    using CallaRo.Core.Telemetry;
    using System;

    /// <summary>
    /// AddAttribute returns the wrapper, so attributes can be chained before SendEvent; it is
    /// disposable.
    /// </summary>
    internal interface IOpenTelemetrySerilogWrapper : IDisposable
    {
        IOpenTelemetrySerilogWrapper AddAttribute(string key, object value);
        void SendEvent();
    }
    internal interface ITelemetryService : IDisposable
    {
        void SendEvent(TelemetryEvent telemetryEvent);
    }
}
namespace CallaRo.Core.Interfaces.Transfer.ProgressReporting
{
    using CallaRo.Core.Transfer.ProgressReporting;
    using CallaRo.Interfaces.ProgressReporting;

    /// <summary>
    /// Turns the latest statistics snapshot into a TransferJobStatistics.
    /// </summary>
    internal interface IStatisticsAggregator
    {
        TransferJobStatistics Aggregate(JobStatisticsDto latestJobStatisticsDto);
    }
}
namespace CallaRo.Core.Interfaces.Utility
{
    using Polly;
    using System;
    using System.Net.Http;

    internal interface IAssemblyInfoProvider
    {
        Version Version { get; }
        string ClientName { get; }
        string ProviderAssemblyName { get; }
    }
    /// <summary>
    /// Each Create call hands back a Polly policy over results of type T.
    /// </summary>
    internal interface IPolicyProvider<T>
    {
        IAsyncPolicy<T> Create();
    }
}
namespace CallaRo.Core.Interfaces.Utility.Policies
{
    using Polly;
    using System.Net.Http;

    /// <summary>
    /// One policy wraps string-returning credential acquisition, the other wraps HTTP calls that
    /// may answer 401.
    /// </summary>
    internal interface IAuthenticationRetryPolicyProvider
    {
        IAsyncPolicy<string> CreateOnFailedToAcquireCredentials();
        IAsyncPolicy<HttpResponseMessage> CreateOnUnauthorized();
    }
}
namespace CallaRo.Core.Logging
{
    internal enum Operation
    {
        TransferSdk,
        TAPI
    }
}
namespace CallaRo.Core.Logging.Authentication
{
    using System;
    using System.Threading.Tasks;

    internal interface IConfigurationConnectorExecutor
    {
        Task<Configuration> ExecuteAsync(Guid transferJobId);
    }
}
namespace CallaRo.Core.Transfer
{
    /// <summary>
    /// Upload starts at 1 and Download is 2, so default(TransferDirection), which is 0, matches no
    /// named direction.
    /// </summary>
    internal enum TransferDirection
    {
        Upload = 1,
        Download
    }
}
namespace CallaRo.Core.Transfer.Job
{
    using CallaRo.Core.Transfer.ProgressReporting;
    using CallaRo.Interfaces.ProgressReporting;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    internal interface IJobExecutor
    {
        Task<TransferJobResult> ExecuteAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Three observable streams in one type: subscribers pick step progress, item or statistics
    /// updates by the observer type they pass to Subscribe.
    /// </summary>
    internal interface ITransferJob : IObservable<StepProgress>, IObservable<JobItemDto>, IObservable<JobStatisticsDto>
    {
        Guid JobId { get; }
        string Source { get; }
        string Destination { get; }
        TransferDirection Direction { get; }
        string Name { get; }
        Task<TransferJobResult> ExecuteAsync(CancellationToken cancellationToken);
    }
}
namespace CallaRo.Core.Transfer.ProgressReporting
{
    using System;

    /// <summary>
    /// Value 0 is unnamed; Synchronization keeps 2, and CloudUpload and CloudEnumeration follow as
    /// 3 and 4, so deleting Synchronization would renumber them.
    /// </summary>
    internal enum ProgressSource
    {
        TapiTransfer = 1,

        [Obsolete("This progress source is not used anymore and will be removed in the future.")]
        Synchronization = 2,
        CloudUpload,
        CloudEnumeration
    }
}
