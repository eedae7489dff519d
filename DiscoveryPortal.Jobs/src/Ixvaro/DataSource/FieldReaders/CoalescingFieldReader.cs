namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders
{
	using System;
	using System.Collections.Generic;
	using DiscoveryPortal.Ixvaro;
	using DiscoveryPortal.Ixvaro.Document;
	using DiscoveryPortal.Ixvaro.Fields;

	/// <summary>
	/// A custom field whose value is the first non-empty value of its source fields, in the order
	/// the custom field lists them; a missing source reader is passed over. When the sources differ
	/// in type the value is given as text.
	/// </summary>
	internal sealed class CoalescingFieldReader : FieldReader
	{
		private readonly IList<FieldReader> fields;

		public CoalescingFieldReader(IxvaroFieldId fieldId, IList<FieldReader> fields, Type type)
			: base(fieldId, type)
		{
			this.fields = fields;
		}

		public override object Read(IxvaroExportDocument document, IxvaroCase ixvaroCase)
		{
			foreach (var field in fields)
			{
				if (field == null)
				{
					continue;
				}

				var value = field.Read(document, ixvaroCase);
				if (value == null || (value is string text && text.Length == 0))
				{
					continue;
				}

				return Type == typeof(string) ? value.ToString() : value;
			}

			return null;
		}
	}
}
