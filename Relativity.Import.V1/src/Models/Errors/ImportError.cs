/*
 * Groups the error details for one record, identified by its line number and object identifier.
 * The given list is stored as passed.
 */
using System;
using System.Collections.Generic;

namespace Relativity.Import.V1.Models.Errors
{
	[Serializable]
	public sealed class ImportError
	{
		public ImportError(int lineNumber, string objectIdentifier, List<ErrorDetail> errorDetails)
		{
			LineNumber = lineNumber;
			ErrorDetails = errorDetails;
			ObjectIdentifier = objectIdentifier;
		}

		public int LineNumber { get; set; }
		public string ObjectIdentifier { get; set; }
		public List<ErrorDetail> ErrorDetails { get; set; }
	}
}
