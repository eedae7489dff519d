using System;
using System.Collections.Generic;
using DiscoveryPortal.Domain.DataWrangling.Results;

namespace DiscoveryPortal.Api.DataWrangling.Responses
{
	/// <summary>
	/// Defines a response resource for retrieve wrangler filter template result.
	/// </summary>
	/// <param name="Success">If filter template retrieval is successful.</param>
	/// <param name="Errors">Errors when operation is unsuccessful.</param>
	/// <param name="Warnings">Warning of the operation.</param>
	/// <param name="FiletypesToExclude">Contains a list of filetypes to exclude.</param>
	/// <param name="StartDate">Filter start date from filter template.</param>
	/// <param name="EndDate">Filter end date from filter template.</param>
	public sealed record RetrieveFilterTemplateResponse(
		bool Success,
		string Errors,
		IEnumerable<string> Warnings,
		IList<string> FiletypesToExclude,
		DateTime? StartDate,
		DateTime? EndDate
	)
	{
		/// <summary>
		/// Create from <see cref="RetrieveWranglerFilterTemplateResult"/>.
		/// </summary>
		/// <param name="result">Result to pull data from.</param>
		/// <returns>New response from <paramref name="result"/>.</returns>
		public static RetrieveFilterTemplateResponse Create(RetrieveWranglerFilterTemplateResult result)
			=> new(
				Success: result.Success,
				Errors: result.Errors,
				Warnings: result.Warnings,
				FiletypesToExclude: result.FiletypesToExclude,
				StartDate: result.StartDate,
				EndDate: result.EndDate
			);
	}
}
