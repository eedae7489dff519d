/*
 * Exception for failed data retrieval that carries a Recoverable flag, fixed at construction,
 * alongside the message and inner exception.
 */
namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
	public class DataRetrievalException : System.Exception
	{
		private readonly bool _recoverable;

		public bool Recoverable
		{
			get { return _recoverable; }
		}

		public DataRetrievalException(string message, System.Exception innerException, bool recoverable) :
			base(message, innerException)
		{
			_recoverable = recoverable;
		}
	}
}
