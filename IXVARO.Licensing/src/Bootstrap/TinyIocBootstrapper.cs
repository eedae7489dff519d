using IXVARO.Licensing.Common.FileService;
using IXVARO.Licensing.Common.MachineName;
using IXVARO.Licensing.Core.Features;
using IXVARO.Licensing.Core.Managers;
using IXVARO.Licensing.Models;
using IXVARO.Licensing.Sentinel.Ems;
using IXVARO.Licensing.Sentinel.Ems.Activation;
using IXVARO.Licensing.Sentinel.Ems.Deactivation;
using IXVARO.Licensing.Sentinel.Ems.Parsers;
using IXVARO.Licensing.Sentinel.Rms;
using IXVARO.Licensing.Sentinel.Rms.Activations;
using IXVARO.Licensing.Sentinel.Rms.Client;
using IXVARO.Licensing.Sentinel.Rms.Connection;
using IXVARO.Licensing.Sentinel.Rms.Feature;
using IXVARO.Licensing.Sentinel.Rms.Deactivation;
using IXVARO.Licensing.Sentinel.Rms.LicenseFile;
using IXVARO.Licensing.Sentinel.Rms.Licenses;
using IXVARO.Licensing.Sentinel.Rms.LockCode;
using IXVARO.Licensing.Services.Comment;
using IXVARO.Licensing.Services.Config;
using IXVARO.Licensing.Services.Deactivation;
using IXVARO.Licensing.Services.Feature;
using TinyIoC;

namespace IXVARO.Licensing.Bootstrap
{
    /// <summary>
    /// Registers the licensing services. One RMS client core and its handle bookkeeping are shared
    /// by everything; license managers, license models and checkout monitors are built per request,
    /// since they take their server, monitor and callback as named parameters.
    /// </summary>
    internal static class TinyIocBootstrapper
    {
        /// <summary>
        /// Registrations are lazy, so their order matters only where a later Register for the same
        /// interface replaces an earlier one.
        /// </summary>
        public static void Setup(TinyIoCContainer container)
        {
            // Managers and models
            container.Register<ILicenseManager, LicenseManager>().AsMultiInstance();
            // Without AsMultiInstance, TinyIoC keeps one shared instance per container.
            container.Register<ILicenseModelFactory, LicenseModelFactory>();
            // A singleton here would give every manager the same model and the same callback.
            container.Register<ILicenseModel, LicenseModel>().AsMultiInstance();
            container.Register<ICheckOutValidatorMonitor, CheckOutValidatorMonitor>().AsMultiInstance();
            container.Register<ICheckOutValidatorInterval, CheckOutValidatorInterval>();
            container.Register<IConnectionModel, ConnectionModel>();
            container.Register<IFeatureListModel, FeatureListModel>();
            container.Register<IClientInfoModel, ClientInfoModel>();
            container.Register<ICanActivateModel, CanActivateModel>();
            container.Register<ILockCodeGeneratorModel, LockCodeGeneratorModel>();
            container.Register<IOnlineActivationModel, OnlineActivationModel>();
            container.Register<IManualActivationModel, ManualActivationModel>();
            container.Register<IOnlineDeactivationModel, OnlineDeactivationModel>();
            container.Register<IActivationInfoFactory, ActivationInfoFactory>();

            // Configuration and shared helpers
            container.Register<IAppConfigManager, AppConfigManager>();
            container.Register<IConnectionModeConfigService, ConnectionModeConfigService>();
            container.Register<ICommentGenerator, CommentGenerator>();
            container.Register<IFileReader, FileReader>();
            container.Register<ILocalMachineNameCheck, LocalMachineNameCheck>();

            // RMS client
            container.Register<IRmsCore, RmsCore>();
            container.Register<IHandleManager, LicenseHandleManager>();
            container.Register<IRmsCheckInCheckOutService, RmsCheckInCheckOut>();
            container.Register<IRmsUnDockReDockService, RmsUnDockReDock>();
            container.Register<IRmsFeatureLister, RmsFeatureLister>();
            // The factory delegate forwards to the singleton lister, so IFeatureList and
            // IRmsFeatureLister are one object. Registering RmsFeatureLister directly would create
            // a second instance.
            container.Register<IFeatureList>((c, p) => c.Resolve<IRmsFeatureLister>());
            container.Register<IRmsClientInformation, RmsClientInformation>();
            container.Register<IServerValidator, RmsServerValidator>();
            container.Register<IConnectionValidator, ConnectionValidator>();
            container.Register<ILicenseServerConnect, LicenseServerConnect>();
            container.Register<IRmsCanActivate, RmsLocalCanActivate>();
            container.Register<ILockCodeGenerator, LockCodeGenerator>();
            container.Register<IMachineIdConfiguration, MachineIdConfiguration>();
            container.Register<ILicenseCodePersister, LicenseCodePersister>();
            container.Register<ILicenseCodeLocator, LicenseCodeLocator>();
            container.Register<ILicenseCodeActivationIdReader, LicenseCodeActivationIdReader>();
            container.Register<ILicenseStringInformationRetriever, LicenseStringInformationRetriever>();
            container.Register<IRmsDecodeClient, RmsDecodeClient>();
            container.Register<IRmsDecode, RmsDecode>();
            container.Register<IRmsClient, RmsClient>();
            container.Register<IPermissionTicketProcessor, PermissionTicketProcessor>();

            // EMS web service
            container.Register<IEmsCore, EmsCore>();
            container.Register<IEmsResponseReader, EmsResponseReader>();
            container.Register<IOnlineEidActivator, OnlineEidActivator>();
            container.Register<IOnlineEidDeactivator, OnlineEidDeactivator>();
            container.Register<IDeactivationCapabilityValidator, DeactivationCapabilityValidator>();
        }
    }
}
