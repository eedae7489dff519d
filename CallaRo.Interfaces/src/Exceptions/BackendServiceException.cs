namespace CallaRo.Interfaces.Exceptions
{
	using System;
	using System.Collections.Generic;
	using System.Net;

	/// <summary>
	/// Thrown when the transfer service answers with an error or cannot be reached.
	/// </summary>
	[Serializable]
	public class BackendServiceException : TransferSdkException
	{
		/// <summary>
		/// Texts the service sends with a 401 when the caller is signed in but lacks the permission
		/// (so retrying with a fresh token does not help).
		/// </summary>
		private static readonly HashSet<string> _forbiddenMessages = new(StringComparer.OrdinalIgnoreCase)
		{
			"Forbidden",
		};

		/// <summary>Initializes a new instance with a message.</summary>
		/// <param name="message">The message.</param>
		public BackendServiceException(string message) : base(message)
		{
		}

		/// <summary>Initializes a new instance with a message and the inner exception.</summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public BackendServiceException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>Gets or sets the HTTP status code of the answer, 0 when there was none.</summary>
		public HttpStatusCode StatusCode { get; set; }

		/// <summary>
		/// Tells whether a 401 answer's text means "no permission" rather than "bad credentials".
		/// </summary>
		/// <param name="message">The text of the answer.</param>
		/// <returns><c>true</c> for a registered forbidden message.</returns>
		public static bool IsRegisteredForbiddenMessage(string message) => message != null && _forbiddenMessages.Contains(message.Trim());
	}
}
