/*
 * Holds the field mappings that the fields builders copy from their lists as an array.
 */
using System;

namespace Relativity.Import.V1.Models.Settings
{
	[Serializable]
	public class FieldsSettings
	{
		public FieldMapping[] FieldMappings { get; set; }
	}
}
