/*
 * Decides whether two ExceptionFilter instances hold the same criteria, checking the flag and then
 * each id list in turn and returning false at the first difference; exception types count only
 * when compareTypes is set.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixvaro.EdaIntegration.Exceptions {
	public class ExceptionFilterEqualityComparer : IEqualityComparer<ExceptionFilter> {
		private readonly bool _compareTypes;

		/// <summary>
		/// compareTypes defaults to false, so two filters that differ only in Types are reported
		/// equal.
		/// </summary>
		public ExceptionFilterEqualityComparer(bool compareTypes = false) {
			_compareTypes = compareTypes;
		}

		public bool Equals(ExceptionFilter x, ExceptionFilter y) {
			if (x == null && y == null) {
				return true;
			}

			if (x == null || y == null) {
				return false;
			}

			if (x.IncludeExceptionsForExcludedDocuments != y.IncludeExceptionsForExcludedDocuments) {
				return false;
			}

			// A null list counts as empty, so null equals an empty list; SequenceEqual is
			// order-sensitive, so [1,2] and [2,1] are not equal.
			if (!(x.CustodianIds ?? new List<int>()).SequenceEqual(y.CustodianIds ?? new List<int>())) {
				return false;
			}

			if (!(x.FileTypeIds ?? new List<int>()).SequenceEqual(y.FileTypeIds ?? new List<int>())) {
				return false;
			}

			if (!(x.ImportSetIds ?? new List<int>()).SequenceEqual(y.ImportSetIds ?? new List<int>())) {
				return false;
			}
			
			if (!(x.SourceIds ?? new List<int>()).SequenceEqual(y.SourceIds ?? new List<int>())) {
				return false;
			}

			if (_compareTypes && !(x.Types ?? new List<EdaIntegrationContract.Exceptions.ExceptionType>()).SequenceEqual(y.Types ?? new List<EdaIntegrationContract.Exceptions.ExceptionType>())) {
				return false;
			}

			return true;
		}

		public int GetHashCode(ExceptionFilter obj) {
			return base.GetHashCode();
		}
	}
}
