using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Authentication.Validation
{
	/// <summary>
	/// One check of an authentication validator: true when the value passes it.
	/// </summary>
	internal interface IValidationRule<in T>
	{
		Task<bool> ValidateAsync(T value);
	}
}
