using System;
using System.Runtime.Serialization;

namespace IXVARO.Licensing
{
	/// <summary>
	/// Exception thrown when there are no licenses checked out for a given feature.
	/// </summary>
	[Serializable]
	public class NoLicensesCheckedOutException : LicensingCoreException
	{
		/// <summary>
		/// Only this parameterless form writes a log entry; the other constructors do not log.
		/// </summary>
		public NoLicensesCheckedOutException()
		{
			VELMELIA.Logging.Log.Error($"{nameof(NoLicensesCheckedOutException)} thrown");
		}

		/// <summary>
		/// The message holds only the feature name, prefixed with "Feature: ".
		/// </summary>
		public NoLicensesCheckedOutException(string featureName) : base("Feature: " + featureName) { }

		public NoLicensesCheckedOutException(string message, Exception inner) : base(message, inner) { }

		protected NoLicensesCheckedOutException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}
}
