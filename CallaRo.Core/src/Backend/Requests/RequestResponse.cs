namespace CallaRo.Core.Backend.Requests
{
	using System;
	using System.Collections.Generic;

	#region Supporting Types
	/// <summary>
	/// Wraps a request so it sits under a single Request property.
	/// </summary>
	internal record RequestWrapper<T>(T Request);

	#endregion
	#region Requests

	internal abstract record BaseRequest
	{
		protected BaseRequest()
		{
			// WorkspaceID starts at -1, so a request built without one sends -1 rather than 0.
			this.WorkspaceID = -1;
		}

		public Guid CorrelationID { get; init; }
		public int WorkspaceID { get; init; }
		public Guid TransferJobID { get; init; }
	}
	internal record GetConfigurationRequest : BaseRequest
	{
	}

	internal record GetJobDetailsRequest : BaseRequest
	{
	}

	/// <summary>
	/// Defines basic information to execute the very basics of a wormhole/transfer job which carries over to each type of job (upload, download, throughput).
	/// </summary>
	internal abstract record ThroughputCheckTransferJobRequest : BaseRequest
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ThroughputCheckTransferJobRequest"/> class.
		/// </summary>
		protected ThroughputCheckTransferJobRequest()
		{
			// Tags starts as an empty dictionary, never null, so derived requests that set no tags
			// still send an empty collection.
			this.Tags = new Dictionary<string, string>();
		}

		/// <summary>
		/// Gets the directory name to be used for the transfer.
		/// </summary>
		public string? DestinationFullPath { get; init; }

		/// <summary>
		/// Gets the tags sent indicating that this is a download or upload transfer job - only sent for specific throughput endpoint, not normal transfer job endpoints.
		/// </summary>
		public Dictionary<string, string> Tags { get; init; }
	}

	internal record GetTokenRequest : BaseRequest
	{
		public Permissions Permissions { get; init; }
	}

	internal record RegisterUploadJobRequest : TransferJobRequest
	{
	}

	internal record RegisterDownloadFileJobRequest : TransferJobRequest
	{
		/// <summary>
		/// The filename tag takes sourceFilename as given. The null-forgiving operator only
		/// silences the warning, so a null name is stored as a null value.
		/// </summary>
		public RegisterDownloadFileJobRequest(string? sourceFilename)
			: base()
		{
			// hard coded values for ARM
			this.Tags = new Dictionary<string, string>
			{
				{ "download", "dd8d041a00c64c929b2354b60f902fbe" },
				{ "filename", sourceFilename! },
			};
			// Setting the largest DateTimeOffset means the job effectively never reaches a cleanup
			// date.
			CleanupDate = DateTimeOffset.MaxValue; // no cleanup dates for ARM
		}
	}

	internal record RegisterDownloadDirectoryJobRequest : TransferJobRequest
	{
		public RegisterDownloadDirectoryJobRequest()
			: base()
		{
			// hard coded values for ARM
			this.Tags = new Dictionary<string, string>
			{
				{ "download", "dd8d041a00c64c929b2354b60f902fbe" },
			};
			CleanupDate = DateTimeOffset.MaxValue; // no cleanup dates for ARM
		}
	}

	internal record RegisterThroughputCheckUploadDirectoryJobRequest : ThroughputCheckTransferJobRequest
	{
		public RegisterThroughputCheckUploadDirectoryJobRequest()
			: base()
		{
			// Replaces the empty Tags from the base constructor with the single throughputCheck
			// tag.
			this.Tags = new Dictionary<string, string>()
			{
				{ "throughputCheck", TransferServiceSupportedTags.DIAGNOSTIC_JOB_TAG_VALUE },
			};
		}
	}

	/// <summary>
	/// Sent once a transfer finishes. Counts are totals for the job, and TransferStatus may be left
	/// null.
	/// </summary>
	internal record ReportTransferCompletedRequest : BaseRequest
	{
		public long FilesTransferred { get; init; }

		public long BytesTransferred { get; init; }

		public string? TransferStatus { get; init; }
	}
	#endregion
}
