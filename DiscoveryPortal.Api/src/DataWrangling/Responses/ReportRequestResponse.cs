using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Domain.DataWrangling.Results;

namespace DiscoveryPortal.Api.DataWrangling.Responses
{
	/// <summary>
	/// Defines a response resource for create wrangler report result.
	/// </summary>
	/// <param name="Success">If create report operation is successful.</param>
	/// <param name="Errors">Errors when operation is unsuccessful.</param>
	/// <param name="Warnings">Warning of the operation.</param>
	/// <param name="ReportFilesFullPaths">Contains all the report files full path.</param>
	public sealed record ReportRequestResponse(
		bool Success,
		string Errors,
		IEnumerable<string> Warnings,
		IEnumerable<string> ReportFilesFullPaths
	)
	{
		/// <summary>
		/// Whether multiple report files were created.
		/// </summary>
		public bool MultipleReportFilesCreated => ReportFilesFullPaths.Count() > 1;

		/// <summary>
		/// Number of report files created.
		/// </summary>
		public int NumberOfFilesCreated => ReportFilesFullPaths.Count();

		/// <summary>
		/// Typically used when only one report file is created,
		/// this will return the first report file path in <see cref="ReportFilesFullPaths"/>.
		/// </summary>
		public string ReportFileFullPath => ReportFilesFullPaths.Any() ? ReportFilesFullPaths.First() : string.Empty;

		/// <summary>
		/// Create from <see cref="CreateWranglerReportResult"/>.
		/// </summary>
		/// <param name="result">Result to pull data from.</param>
		/// <returns>New response from <paramref name="result"/>.</returns>
		public static ReportRequestResponse Create(CreateWranglerReportResult result)
			=> new(
				Success: result.Success,
				Errors: result.Errors,
				Warnings: result.Warnings,
				ReportFilesFullPaths: result.ReportFilesFullPaths
			);
	}
}
