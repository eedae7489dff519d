/*
 * Exception for a schema version mismatch that holds both versions as ints.
 */
namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
	public class IncorrectVersionException : System.Exception
	{
		private readonly int _detectedVersion;
		private readonly int _requiredVersion;

		/// <summary>
		/// Watch the argument order: detected comes first, yet the message lists the required
		/// version first. For example, (2, 5) reads "Required: 5 Installed: 2".
		/// </summary>
		public IncorrectVersionException(int detectedVersion, int requiredVersion) : base(string.Format("Incorrect schema version. (Required: {0} Installed: {1})", requiredVersion, detectedVersion))
		{
			_detectedVersion = detectedVersion;
			_requiredVersion = requiredVersion;
		}

		public int RequiredVersion
		{
			get { return _requiredVersion; }
        }

		public int DetectedVersion
		{
			get { return _detectedVersion; }
		}
	}
}
