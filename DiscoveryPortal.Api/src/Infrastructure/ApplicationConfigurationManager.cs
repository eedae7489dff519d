/*
 * Turns flat configuration keys into the typed settings records that the review upload, job runner
 * and batch-transfer jobs read. Each explicit Read implementation starts from a freshly built
 * defaults object, looks up its keys in the injected IConfiguration and falls back to those
 * defaults when a key is absent. Numeric job settings are clamped to at least 1. The review
 * connection reader maps a text upload type to the UploadType enum. The upload-tuning reader
 * instead leaves values null when they are missing.
 */
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Domain.Configuration;
using DiscoveryPortal.Jobs;
using DiscoveryPortal.Jobs.IxvaroToRelativity;
using DiscoveryPortal.Jobs.RelativityToIxvaro;
using Microsoft.Extensions.Configuration;
using System;

namespace DiscoveryPortal.Api.Infrastructure
{
	internal sealed class ApplicationConfigurationManager : IReviewConnectionSettingsReader, 
		ISettingsReader<ReviewConnectionSettings>, 
		IJobRunnerSettingsReader, 
		ISettingsReader<JobRunnerSettings>, 
		IReviewUploadSettingsReader, 
		ISettingsReader<ReviewUploadSettings>,
		IIxvaroToRelativityJobSettingsReader,
		ISettingsReader<IxvaroToRelativityJobSettings>,
		IRelativityToIxvaroJobSettingsReader,
		ISettingsReader<RelativityToIxvaroJobSettings>
	{
		/// <summary>
		/// Configuration key names read by the review connection reader, kept public so the same
		/// names can be referenced elsewhere.
		/// </summary>
		public const string DalveVanUploadDestination = "DalveVanUploadDestination";
		public static string DalveVanUploadURL = "DalveVanUploadURL";
		public const string DalveVanUploadType = "DalveVanUploadType";
		public const string TempDataPath = "TempDataPath";
		public const string UfdrEnginePath = "UfdrEnginePath";
		public const string SlackEnginePath = "SlackEnginePath";
		public const string AddQuaroVikToLANROZOWorkflow = "AddQuaroVikToLANROZOWorkflow";

		private readonly IConfiguration configuration;

		public ApplicationConfigurationManager(IConfiguration configuration)
		{
			this.configuration = configuration;
		}

		/// <summary>
		/// Copies the defaults with `with`, so properties this reader does not touch keep their
		/// default values. Missing keys use the default. Any value below 1 becomes 1, so a
		/// configured 0 or -3 yields 1 and the runner cannot end up with zero concurrency or a zero
		/// wait.
		/// </summary>
		JobRunnerSettings ISettingsReader<JobRunnerSettings>.Read()
		{
			JobRunnerSettings defaults = new JobRunnerSettings();
			int maxConcurrentJobs = GetInt(nameof(JobRunnerSettings.MaxConcurrentJobs), defaults.MaxConcurrentJobs);
			int taskIterationWaitSeconds = GetInt(nameof(JobRunnerSettings.TaskIterationWaitSeconds), defaults.TaskIterationWaitSeconds);

			return defaults with
			{
				MaxConcurrentJobs = Math.Max(1, maxConcurrentJobs),
				TaskIterationWaitSeconds = Math.Max(1, taskIterationWaitSeconds)
			};
		}

		/// <summary>
		/// Batch size is clamped the same way: a configured 0 gives a batch size of 1.
		/// </summary>
		IxvaroToRelativityJobSettings ISettingsReader<IxvaroToRelativityJobSettings>.Read()
		{
			IxvaroToRelativityJobSettings defaults = new IxvaroToRelativityJobSettings();
			int ixvaroBatchSize = GetInt(nameof(IxvaroToRelativityJobSettings.IxvaroBatchSize), defaults.IxvaroBatchSize);

			return defaults with
			{
				IxvaroBatchSize = Math.Max(1, ixvaroBatchSize)
			};
		}

		RelativityToIxvaroJobSettings ISettingsReader<RelativityToIxvaroJobSettings>.Read()
		{
			RelativityToIxvaroJobSettings defaults = new RelativityToIxvaroJobSettings();
			int relativityBatchSize = GetInt(nameof(RelativityToIxvaroJobSettings.RelativityBatchSize), defaults.RelativityBatchSize);

			return defaults with
			{
				RelativityBatchSize = Math.Max(1, relativityBatchSize)
			};
		}

		/// <summary>
		/// Built with a new initializer rather than `with`, so only the properties listed here are
		/// set from configuration.
		/// </summary>
		ReviewConnectionSettings ISettingsReader<ReviewConnectionSettings>.Read()
		{
			ReviewConnectionSettings defaults = new ReviewConnectionSettings();
			// The value is lowercased before matching, so "SMB" and "smb" both select Smb. Any
			// string that is not listed, such as "sftp", falls through to Ftp.
			string uploadType = GetString(DalveVanUploadType, defaults.UploadType.ToString()).ToLower();

			return new ReviewConnectionSettings
			{
				UploadType = uploadType switch
				{
					"smb" => UploadType.Smb,
					"local" => UploadType.Local,
					"c9rinternal" => UploadType.LanrozoInternal,
					_ => UploadType.Ftp,
				},
				AuthenticationUrl = GetString(DalveVanUploadURL, defaults.AuthenticationUrl),
				UploadDestination = GetString(DalveVanUploadDestination, defaults.UploadDestination),
				TempDataPath = GetString(TempDataPath, defaults.TempDataPath),
				UfdrEnginePath = GetString(UfdrEnginePath, defaults.UfdrEnginePath),
				SlackEnginePath = GetString(SlackEnginePath, defaults.SlackEnginePath),
				AddQuaroVikToLANROZOWorkflow = GetBool(AddQuaroVikToLANROZOWorkflow, defaults.AddQuaroVikToLANROZOWorkflow)
			};
		}

		/// <summary>
		/// No defaults are supplied here: each value is null when its key is absent, and the
		/// consumer of these settings decides how to handle that.
		/// </summary>
		ReviewUploadSettings ISettingsReader<ReviewUploadSettings>.Read()
		{
			return new ReviewUploadSettings
			{
				MaxFtpUploadTrys = GetNullableInt("DalveVanMaxFtpUploadTrys"),
				CompressionPartitionThreshold = GetNullableInt("DalveVanCompressionPartitionThreshold"),
				FtpReadTimeout = GetNullableInt("DalveVanFtpReadTimeout")
			};
		}

		private int GetInt(string name, int defaultValue)
		{
			return configuration.GetValue(name, defaultValue);
		}

		private bool GetBool(string name, bool defaultValue)
		{
			return configuration.GetValue(name, defaultValue);
		}

		/// <summary>
		/// Reads the key as int? with a null fallback, so a missing key gives null rather than 0.
		/// </summary>
		private int? GetNullableInt(string name)
		{
			return configuration.GetValue<int?>(name, null);
		}

		private string GetString(string name, string defaultValue = null)
		{
			return configuration.GetValue(name, defaultValue);
		}
	}
}
