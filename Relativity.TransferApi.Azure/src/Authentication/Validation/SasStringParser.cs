/*
 * Reads the permission and policy fields from a SAS token's query string.
 */
using System.Linq;
using System.Web;

namespace Relativity.TransferApi.Azure.Authentication.Validation
{
	// Query parameters, see https://docs.microsoft.com/en-us/rest/api/storageservices/create-account-sas#specify-the-account-sas-parameters
	internal static class SasStringParser
	{
		private const string _PERMISSIONS_QUERY = "sp";
		private const string _POLICY_REFERENCE_QUERY = "si";

		public static bool CheckPermission(string sasToken, char permission)
		{
			string permissions = ParseQueryString(sasToken, _PERMISSIONS_QUERY);
			// Each character of sp is one permission letter: for sp=rl, 'r' and 'l' succeed and
			// 'w' fails.
			return permissions.Any(perm => perm.Equals(permission));
		}

		public static bool IsNamedPolicy(string sasToken)
		{
			string policyReference = ParseQueryString(sasToken, _POLICY_REFERENCE_QUERY);
			return !string.IsNullOrEmpty(policyReference);
		}

		private static string ParseQueryString(string sasToken, string query)
		{
			// HttpUtility.ParseQueryString drops a single leading '?', so the SASToken form with
			// '?' parses the same as without it. The indexer yields null for an absent key.
			return HttpUtility.ParseQueryString(sasToken)[query];
		}
	}
}
