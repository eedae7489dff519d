using DiscoveryPortal.Domain.Jobs;

using System.Collections.Generic;

namespace DiscoveryPortal.Domain.Licensing
{
	public sealed class LicenseManager
	{
		private readonly ILicensingRepository licensingRepository;

		public LicenseManager(ILicensingRepository licensingRepository)
			=> this.licensingRepository = licensingRepository;

		public LicenseConfiguration GetConfiguration()
			=> licensingRepository.GetConfiguration();

		/// <summary>
		/// Only three source/target pairs reach the repository: None to None, IXVARO to None, and
		/// Relativity to IXVARO. Every other pair is reported Valid without any repository call.
		/// </summary>
		public LicenseTestResult GetLicenseStatus(
			SourceApplication source,
			TargetApplication target)
		{
			if ((source == SourceApplication.None && target == TargetApplication.None)
				|| (source == SourceApplication.IXVARO && target == TargetApplication.None)
				|| (source == SourceApplication.Relativity && target == TargetApplication.IXVARO))
			{
				return licensingRepository.GetLicenseStatus(source, target);
			}
			else
			{
				return new LicenseTestResult
				{
					Status = LicenseStatus.Valid
				};
			}
		}

		/// <summary>
		/// Passes through to the repository. Empty or null handling is left to the repository.
		/// </summary>
		public IReadOnlyCollection<WorkflowFeature> GetEnabledWorkflowFeatures()
			=> licensingRepository.GetEnabledWorkflowFeatures();

		public void SaveConfiguration(LicenseConfiguration configuration)
			=> licensingRepository.SaveConfiguration(configuration);

		public LicenseTestResult TestConfiguration(LicenseConfiguration configuration)
			=> licensingRepository.TestConfiguration(configuration);
	}
}
