namespace Relativity.TransferApi.Interfaces.Exceptions.Adapters
{
	using System;

	/// <summary>
	/// Converts transfer exceptions to <see cref="TapiException"/>.
	/// </summary>
	/// <typeparam name="TResult"> Type of result.</typeparam>
	/// <typeparam name="TException">Type of exception.</typeparam>
	/// <remarks>
	/// This should be used only for exceptions where no <see cref="TransferResult"/> or <see cref="TransferStatistics"/> are not available anywhere.
	/// </remarks>
	internal interface IExceptionAdapterWithResult<in TResult, in TException>
		where TException : Exception
	{
		/// <summary>
		/// Converts transfer exceptions to <see cref="TapiException"/>.
		/// </summary>
		/// <param name="result">
		/// The result to analyze and extract information about exception's cause.
		/// </param>
		/// <param name="exception">
		/// The throwable exception object.
		/// </param>
		/// <returns>
		/// An instance of <see cref="TapiException"/>.
		/// </returns>
		TapiException Adapt(TResult result, TException exception);
	}
}
