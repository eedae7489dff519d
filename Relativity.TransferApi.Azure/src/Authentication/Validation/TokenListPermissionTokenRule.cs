/*
 * Checks that a standalone SAS token grants list permission by looking for 'l' in its sp field,
 * without contacting storage.
 */
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;

namespace Relativity.TransferApi.Azure.Authentication.Validation
{
	internal class TokenListPermissionTokenRule : IValidationRule<string>
	{
		public Task<bool> ValidateAsync(string sasToken)
		{
			return Task.FromResult(SasStringParser.CheckPermission(sasToken, 'l'));
		}
	}
}
