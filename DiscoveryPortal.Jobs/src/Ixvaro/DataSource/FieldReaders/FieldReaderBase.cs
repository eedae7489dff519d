namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders
{
	using System;
	using VELMELIA.Communicator;
	using DiscoveryPortal.Ixvaro;
	using DiscoveryPortal.Ixvaro.Document;
	using DiscoveryPortal.Ixvaro.Fields;

	using FieldId = VELMELIA.Communicator.FieldId;

	/// <summary>
	/// Reads one field value from an exported IXVARO document; the declared type becomes the
	/// field's definition in the transfer document schema.
	/// </summary>
	internal class FieldReader
	{
		private readonly Func<IxvaroExportDocument, IxvaroCase, object> reader;

		public FieldReader(FieldId fieldId, Func<IxvaroExportDocument, IxvaroCase, object> reader, Type type)
		{
			FieldId = fieldId;
			Type = type;
			this.reader = reader;
		}

		protected FieldReader(FieldId fieldId, Type type)
			: this(fieldId, null, type)
		{
		}

		protected FieldReader(IxvaroFieldId fieldId, Type type)
			: this(fieldId.ToFieldId(), null, type)
		{
		}

		public FieldId FieldId { get; }

		public Type Type { get; }

		public FieldDefinition FieldDefinition => new FieldDefinition(FieldId, Type);

		public virtual object Read(IxvaroExportDocument document, IxvaroCase ixvaroCase)
			=> reader(document, ixvaroCase);
	}
}
