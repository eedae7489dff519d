/*
 * Holds the criteria for selecting exceptions: id lists for custodians, file types, import sets
 * and sources, a list of exception types, and a flag for exceptions on excluded documents; a
 * second constructor copies another filter.
 */
using System.Collections.Generic;

using EdaIntegrationContract.Exceptions;

namespace Ixvaro.EdaIntegration.Exceptions {
	public class ExceptionFilter : IExceptionFilter {
		public ExceptionFilter() { }

		/// <summary>
		/// Each non-null list is enumerated into a new List, so later changes to the source's
		/// sequences don't reach this filter; null lists stay null here, and a null copyFrom gives
		/// all-null lists and a false flag.
		/// </summary>
		public ExceptionFilter(IExceptionFilter copyFrom) {
			if (copyFrom?.CustodianIds != null) {
				var newList = new List<int>();
				newList.AddRange(copyFrom.CustodianIds);
				CustodianIds = newList;
			}

			if (copyFrom?.FileTypeIds != null) {
				var newList = new List<int>();
				newList.AddRange(copyFrom.FileTypeIds);
				FileTypeIds = newList;
			}

			if (copyFrom?.ImportSetIds != null) {
				var newList = new List<int>();
				newList.AddRange(copyFrom.ImportSetIds);
				ImportSetIds = newList;
			}

			if (copyFrom?.Types != null) {
				var newList = new List<ExceptionType>();
				newList.AddRange(copyFrom.Types);
				Types = newList;
			}

			if (copyFrom?.SourceIds != null) {
				var newList = new List<int>();
				newList.AddRange(copyFrom.SourceIds);
				SourceIds = newList;
			}

			IncludeExceptionsForExcludedDocuments = copyFrom?.IncludeExceptionsForExcludedDocuments ?? false;
		}

		public IEnumerable<int> CustodianIds { get; set; }
		public IEnumerable<int> FileTypeIds { get; set; }
		public IEnumerable<int> ImportSetIds { get; set; }
		public bool IncludeExceptionsForExcludedDocuments { get; set; }
		public IEnumerable<int> SourceIds { get; set; }
		public IEnumerable<ExceptionType> Types { get; set; }
	}
}
