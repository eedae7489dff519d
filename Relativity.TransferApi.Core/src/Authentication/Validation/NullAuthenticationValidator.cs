/*
 * Validator that accepts any credentials, including null, by returning an already completed task
 * without inspecting them.
 */
namespace Relativity.TransferApi.Core.Authentication.Validation;

using System.Threading.Tasks;
using Relativity.TransferApi.Core.Interfaces.Authentication.Validation;

internal class NullAuthenticationValidator<TCredentials> : IAuthenticationValidator<TCredentials>
{
    public Task ValidateAsync(TCredentials credentials)
    {
        return Task.CompletedTask;
    }
}
