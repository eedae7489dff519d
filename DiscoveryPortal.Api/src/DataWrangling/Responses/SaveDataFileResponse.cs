using System.Collections.Generic;
using DiscoveryPortal.Domain.DataWrangling.Results;

namespace DiscoveryPortal.Api.DataWrangling.Responses
{
	/// <summary>
	/// Defines a response resource for save wrangler data file result.
	/// </summary>
	/// <param name="Success">If save file operation is successful.</param>
	/// <param name="Errors">Errors when operation is unsuccessful.</param>
	/// <param name="Warnings">Warning of the operation.</param>
	/// <param name="FileName">Saved file name.</param>
	/// <param name="FileSize">Saved file size.</param>
	public sealed record SaveDataFileResponse(
		bool Success,
		string Errors,
		IEnumerable<string> Warnings,
		string FileName,
		long FileSize
	)
	{
		/// <summary>
		/// Create from <see cref="SaveWranglerDataFileResult"/>.
		/// </summary>
		/// <param name="result">Result to pull data from.</param>
		/// <returns>New response from <paramref name="result"/>.</returns>
		public static SaveDataFileResponse Create(SaveWranglerDataFileResult result)
			=> new(
				Success: result.Success,
				Errors: result.Errors,
				Warnings: result.Warnings,
				FileName: result.FileName,
				FileSize: result.FileSize
			);
	}
}
