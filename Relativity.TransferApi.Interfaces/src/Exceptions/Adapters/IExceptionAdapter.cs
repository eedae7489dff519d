namespace Relativity.TransferApi.Interfaces.Exceptions.Adapters
{
	using System;

	/// <summary>
	/// Converts transfer exceptions to <see cref="TapiException"/>.
	/// </summary>
	/// <typeparam name="TException">Type of exception.</typeparam>
	internal interface IExceptionAdapter<in TException>
		where TException : Exception
	{
		/// <summary>
		/// Converts transfer exceptions to <see cref="TapiException"/>.
		/// </summary>
		/// <param name="ex">
		/// The throwable exception object.
		/// </param>
		/// <param name="destinationPath">
		/// The destination path where exception was caused.
		/// </param>
		/// <param name="authenticationTokenHashCode">
		/// The hash code of an authentication token which was used for execution.
		/// </param>
		/// <returns>
		/// An instance of <see cref="TapiException"/>.
		/// </returns>
		TapiException Adapt(
			TException ex,
			string destinationPath = null,
			int authenticationTokenHashCode = default(int));
	}
}
