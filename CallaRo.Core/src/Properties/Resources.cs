namespace CallaRo.Core.Properties
{
	using System.Globalization;
	using System.Resources;

	/// <summary>
	/// Strongly typed access to the strings in Resources.resx.
	/// </summary>
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		/// <summary>Gets the cached resource manager.</summary>
		internal static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("CallaRo.Core.Properties.Resources", typeof(Resources).Assembly);

		/// <summary>Gets or sets the culture used for lookups.</summary>
		internal static CultureInfo Culture
		{
			get => resourceCulture;
			set => resourceCulture = value;
		}

		/// <summary>Looks up a localized string similar to Communication with the transfer service failed. {0}</summary>
		internal static string TransferServiceCommunicationException => ResourceManager.GetString("TransferServiceCommunicationException", resourceCulture);

		/// <summary>Looks up a localized string similar to Transfer job '{0}' is already registered for another path or kind of transfer.</summary>
		internal static string RegisterTransferException => ResourceManager.GetString("RegisterTransferException", resourceCulture);

		/// <summary>Looks up a localized string similar to Failed to get the access token from the authentication provider.</summary>
		internal static string FailedToGetRelativityCredentialsTokenException => ResourceManager.GetString("FailedToGetRelativityCredentialsTokenException", resourceCulture);

		/// <summary>Looks up a localized string similar to Failed to get the configuration from the transfer service.</summary>
		internal static string FailedToGetConfigurationException => ResourceManager.GetString("FailedToGetConfigurationException", resourceCulture);

		/// <summary>Looks up a localized string similar to Failed to get the configuration from the transfer service. Check the inner exception for details.</summary>
		internal static string FailedToGetConfigurationFromTransferService => ResourceManager.GetString("FailedToGetConfigurationFromTransferService", resourceCulture);

		/// <summary>Looks up a localized string similar to Failed to get the fileshare path of the transfer job.</summary>
		internal static string FailedToGetFilesharePathException => ResourceManager.GetString("FailedToGetFilesharePathException", resourceCulture);

		/// <summary>Looks up a localized string similar to Cannot extract the telemetry base address from '{0}'.</summary>
		internal static string FailedToExtractGarmeVexBaseAddress => ResourceManager.GetString("FailedToExtractGarmeVexBaseAddress", resourceCulture);

		/// <summary>Looks up a localized string similar to Value cannot be negative.</summary>
		internal static string NegativeNumberException => ResourceManager.GetString("NegativeNumberException", resourceCulture);

		/// <summary>Looks up a localized string similar to Value cannot be null or empty.</summary>
		internal static string StringNullOrEmptyException => ResourceManager.GetString("StringNullOrEmptyException", resourceCulture);

		/// <summary>Looks up a localized string similar to Value cannot be null or empty.</summary>
		internal static string ValueCanonotBeNullOrEmpty => ResourceManager.GetString("ValueCanonotBeNullOrEmpty", resourceCulture);

		/// <summary>Looks up a localized string similar to No pipeline step types were provided.</summary>
		internal static string NoStepTypesProvidedException => ResourceManager.GetString("NoStepTypesProvidedException", resourceCulture);

		/// <summary>Looks up a localized string similar to Transfer job '{0}' is not a single file transfer.</summary>
		internal static string NotSingleFileTransfer => ResourceManager.GetString("NotSingleFileTransfer", resourceCulture);

		/// <summary>Looks up a localized string similar to The transfer job failed while running its steps. Check the inner exception for details.</summary>
		internal static string PipelineException => ResourceManager.GetString("PipelineException", resourceCulture);
	}
}
