using System;
using System.Text;

namespace DiscoveryPortal.Api.Jobs.Relativity
{
	public sealed class GetIxvaroToRelativityConfigurationRequest
	{
		public Guid IxvaroCaseId { get; set; }

		public string IxvaroExportId { get; set; }

		public int RelativityWorkspaceId { get; set; }

		/// <summary>
		/// Multi-line dump meant for logs; IxvaroCaseId is wrapped in braces and IxvaroExportId in
		/// quotes, so a null or empty export id still shows up.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.AppendLine("GetIxvaroToRelativityConfigurationRequest");
			builder.AppendLine("\tIxvaroCaseId: {" + IxvaroCaseId + "}");
			builder.AppendLine("\tIxvaroExportId: '" + IxvaroExportId + "'");
			builder.AppendLine($"\tRelativityWorkspaceId: {RelativityWorkspaceId}");

			return builder.ToString();
		}
	}
}
