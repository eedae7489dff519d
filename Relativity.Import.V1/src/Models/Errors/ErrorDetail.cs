/*
 * Describes one error on one column of a record: a code, the formatted message, its template and a
 * dictionary of named properties. The constructor copies each argument unchanged, so null
 * arguments stay null.
 */
using System;
using System.Collections.Generic;

namespace Relativity.Import.V1.Models.Errors
{
	[Serializable]
	public class ErrorDetail
	{
		public ErrorDetail(int columnIndex, string errorCode, string errorMessage, string errorMessageTemplate,
			Dictionary<string, string> errorProperties)
		{
			ColumnIndex = columnIndex;
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
			ErrorMessageTemplate = errorMessageTemplate;
			ErrorProperties = errorProperties;
		}

		public int ColumnIndex { get; set; }
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
		public string ErrorMessageTemplate { get; set; }
		public Dictionary<string, string> ErrorProperties { get; set; }
	}
}
