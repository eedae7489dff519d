/*
 * Extracted-text encoding options; ValidateEncoding starts true and Encoding starts null.
 */
using System;

namespace Relativity.Import.V1.Models.Settings
{
	[Serializable]
	public class ExtractedTextSettings
	{
		public string Encoding { get; set; }
		public bool ValidateEncoding { get; set; } = true;
	}
}
