namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders
{
	using DiscoveryPortal.Ixvaro;
	using DiscoveryPortal.Ixvaro.Document;
	using DiscoveryPortal.Ixvaro.Fields;

	/// <summary>
	/// Reads an extended (case-defined) field from the document's extended field values; a
	/// document without a value for the field gives null.
	/// </summary>
	internal sealed class ExtendedFieldReader : FieldReader
	{
		private readonly IxvaroFieldId fieldId;

		public ExtendedFieldReader(IxvaroFieldId fieldId)
			: base(fieldId, typeof(string))
		{
			this.fieldId = fieldId;
		}

		public override object Read(IxvaroExportDocument document, IxvaroCase ixvaroCase)
			=> document.ExtendedFields.TryGetValue(fieldId, out var value) ? value : null;
	}
}
