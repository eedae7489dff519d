namespace DiscoveryPortal.Infrastructure
{
  using System;
  using DiscoveryPortal.DalveVan;
  using DiscoveryPortal.Domain;
  using DiscoveryPortal.Domain.Admin;
  using DiscoveryPortal.Domain.Configuration;
  using DiscoveryPortal.Domain.DataWrangling;
  using DiscoveryPortal.Domain.Jobs;
  using DiscoveryPortal.Domain.Licensing;
  using DiscoveryPortal.Domain.Messages;
  using DiscoveryPortal.Domain.Relativity;
  using DiscoveryPortal.Domain.Review;
  using DiscoveryPortal.Domain.TimeZones;
  using DiscoveryPortal.Infrastructure.Admin;
  using DiscoveryPortal.Infrastructure.Credentials;
  using DiscoveryPortal.Infrastructure.DataWrangling;
  using DiscoveryPortal.Infrastructure.Jobs;
  using DiscoveryPortal.Infrastructure.Ixvaro;
  using DiscoveryPortal.Infrastructure.Licensing;
  using DiscoveryPortal.Infrastructure.LoadFiles;
  using DiscoveryPortal.Infrastructure.Messages;
  using DiscoveryPortal.Infrastructure.Relativity;
  using DiscoveryPortal.Infrastructure.Review;
  using DiscoveryPortal.Infrastructure.Store;
  using DiscoveryPortal.Infrastructure.Templates.IxvaroToRelativity;
  using DiscoveryPortal.Jobs;
  using DiscoveryPortal.Ixvaro;
  using DiscoveryPortal.LoadFile;
  using DiscoveryPortal.Templates.IxvaroToRelativity;
  using Microsoft.Extensions.DependencyInjection;

  using Data.Wrangler.API;
  using Data.Wrangler.API.Interfaces;

  /// <summary>
  /// This class provides extensions to the ServiceCollection class that enable registering infrastructure services.
  /// </summary>
  public static class DependencyInjection
  {
    /// <summary>
    /// Extension method for registering infrastructure services with a service collection.
    /// </summary>
    /// <param name="services">The service collection in which to register the infrastructure services.</param>
    public static void AddPortalInfrastructure(this IServiceCollection services)
    {
      // Register all services in declarative style below. Multiple Add* methods can be
      // chained and will return the same collection that was passed in.
      services
        // Bindings for repositories
        .AddSingleton<ILicensingService, RunTimeLicenseManager>()//singleton
        .AddSingleton<IIxvaroRepository, IxvaroRepository>()
        .AddSingleton<ILicensingRepository, SentinelLicensingRepository>()
        .AddSingleton<ILoadFileRepository, LoadFileRepository>()
        .AddTransient<ICredentialRepository, CredentialRepository>()
        .AddSingleton<IMessageBus, InMemoryMessageBus>()
        .AddTransient<IReviewRepository, ReviewRepository>()
        .AddTransient<IRelativityRepository, RelativityRepository>()
        .AddTransient<IRelativityOneRepository, RelativityOneRepository>()
        .AddTransient<IJobExecutionRepository, JobExecutionRepository>()
        .AddTransient<IJobRepository, JobRepository>()
        .AddTransient<IAdminRepository, AdminRepository>()
        .AddTransient<IIxvaroToRelativityTemplateRepository, IxvaroToRelativityTemplateRepository>()
        .AddTransient<IIxvaroToRelativityOneTemplateRepository, IxvaroToRelativityOneTemplateRepository>()
        .AddTransient<IxvaroCustomFieldRepository>() // Used by other code outside of the DI container.
        .AddTransient<IxvaroConfigurationRepository>() // Used by other code outside of the DI container.
        .AddTransient<IIxvaroExportRepository, IxvaroExportRepository>()
        .AddSingleton<IPstWrangler, PstWrangler>()
        .AddSingleton<IPstWranglerRepository, PstWranglerRepository>()
        .AddSingleton<ISourceFileWrangler, SourceFileWrangler>()
        .AddSingleton<ISourceFileWranglerRepository, SourceFileWranglerRepository>()
        .AddSingleton<IReportWrangler, ReportWrangler>()
        .AddSingleton<IReportWranglerRepository, ReportWranglerRepository>()
        .AddSingleton<IDataFileWrangler, DataFileWrangler>()
        .AddSingleton<IDataFileWranglerRepository, DataFileWranglerRepository>()
        .AddTransient<IUserSettingsRepository, UserSettingsRepository>()
        .AddTransient<IConfigSettings, ConfigSettings>()
        .AddTransient<IMachineSettingsRepository, MachineSettingsRepository>()

        // Bindings for domain managers
        .AddTransient<ReviewManager>()
        .AddTransient<TimeZoneManager>()
        .AddTransient<RelativityManager>()
        .AddTransient<RelativityOneManager>()
        .AddTransient<JobManager>()
        .AddTransient<LicenseManager>()
        .AddTransient<AdminManager>()
        .AddTransient<IxvaroToRelativityConfigurationSettingsTemplateManager>()
        .AddTransient<IxvaroToRelativityOneConfigurationSettingsTemplateManager>()
        .AddTransient<WranglerManager>();

      // This runs after the chained bindings, so data store registrations come after the
      // repositories above in the collection.
      DataStoreFactory.RegisterDataStores(services);

      // Register DalveVan
      services.RegisterReview();
    }

    /// <summary>
    /// Resolving the review settings builds them from both settings readers each time, so
    /// configuration changes are seen by the next resolution.
    /// </summary>
    private static void RegisterReview(this IServiceCollection services)
    {
      // DalveVan, AuthenticationManager, and ReviewSettings are registered as transient because they are or contain
      // HttpClient objects that depend on ServicePointManager properties. Thus, we need to make sure to get a new instance every time
      // DalveVan is injected in Logic/Interop such that the ServicePointManager properties are set at that time.
      services.AddTransient(services =>
      {
        // The null-forgiving operators assume both settings readers are registered elsewhere; if
        // either is missing, Read throws a NullReferenceException when the settings are resolved.
        IReviewConnectionSettingsReader settingsReader = services.GetService<IReviewConnectionSettingsReader>()!;
        ReviewConnectionSettings repositorySettings = settingsReader.Read();

        IReviewUploadSettingsReader reader =
          services.GetService<IReviewUploadSettingsReader>()!;
        ReviewUploadSettings uploadSettings = reader.Read();

        // Do any null checks required to prevent null pointer exceptions in code
        // that needs non-null values.
        ReviewSettings defaults = new ReviewSettings();
        // Each null or blank source value falls back to the matching default, so consumers always
        // get a value for these fields. Only the temp, Ufdr, Slack and workflow values are copied
        // as read, nulls included.
        return defaults with
        {
          AuthenticationUrl = string.IsNullOrWhiteSpace(repositorySettings.AuthenticationUrl) ?
            defaults.AuthenticationUrl : repositorySettings.AuthenticationUrl.AsSpan().Contains(ReviewSettings.LANROZOUploadUrl.AsSpan(), StringComparison.OrdinalIgnoreCase) ?
            repositorySettings.AuthenticationUrl : $"{repositorySettings.AuthenticationUrl.TrimEnd('/')}/{ReviewSettings.LANROZOUploadUrl.TrimStart('/')}",
          UploadDestination = repositorySettings.UploadDestination ?? defaults.UploadDestination,
          UploadType = repositorySettings.UploadType.HasValue ? repositorySettings.UploadType.Value : defaults.UploadType,
          CompressionPartitionThreshold =
            uploadSettings.CompressionPartitionThreshold.HasValue
              ? uploadSettings.CompressionPartitionThreshold.Value : defaults.CompressionPartitionThreshold,
          MaxFtpUploadTrys =
            uploadSettings.MaxFtpUploadTrys.HasValue
              ? uploadSettings.MaxFtpUploadTrys.Value : defaults.MaxFtpUploadTrys,
          DataReadTimeout =
            uploadSettings.FtpReadTimeout.HasValue
              ? uploadSettings.FtpReadTimeout.Value : defaults.DataReadTimeout,

          TempDataPath = repositorySettings.TempDataPath,
          UfdrEnginePath = repositorySettings.UfdrEnginePath,
          SlackEnginePath = repositorySettings.SlackEnginePath,
          AddQuaroVikToLANROZOWorkflow = repositorySettings.AddQuaroVikToLANROZOWorkflow
        };
      });

      // This is transient, so each resolution gets a new instance built with the settings current
      // at that time.
      services.AddTransient<DiscoveryPortal.DalveVan.DalveVan>();

      // The authentication object is taken from a freshly resolved review instance, so it never
      // outlives or is shared with another consumer's instance.
      services.AddTransient(services =>
      {
        return services.GetService<DiscoveryPortal.DalveVan.DalveVan>()!.Authentication;
      });
    }
  }
}
