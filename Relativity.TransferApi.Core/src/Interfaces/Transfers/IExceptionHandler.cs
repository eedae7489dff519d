using System;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	/// <summary>
	/// Runs a transfer step and turns the exceptions of the storage library into the transfer API's
	/// own exceptions.
	/// </summary>
	internal interface IExceptionHandler
	{
		Task<T> HandleAsync<T>(Func<Task<T>> action);
	}
}
