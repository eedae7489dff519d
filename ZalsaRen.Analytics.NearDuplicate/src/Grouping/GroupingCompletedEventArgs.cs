using System;
using System.ComponentModel;

namespace ZalsaRen.Analytics.NearDuplicate.Grouping
{
	/// <summary>
	/// Provides information about the results of an asynchronous grouping operation, such as the most recently generated cluster total,
	/// or the export name for an in-progress export.
	/// </summary>
	public sealed class GroupingCompletedEventArgs : AsyncCompletedEventArgs
	{
		/// <summary>
		/// The export name of the export that was being run, if the grouping process included an export
		/// </summary>
		public string ExportName
		{
			// The export name is passed as the base UserState, so it comes back through the
			// standard async completion property.
			get { return (string)UserState; }
		}

		/// <summary>
		/// Cancelled is always false; a failed run is reported only through error.
		/// </summary>
		internal GroupingCompletedEventArgs(Exception error, string exportName) : base(error, false, exportName)
		{
		}
	}
}
