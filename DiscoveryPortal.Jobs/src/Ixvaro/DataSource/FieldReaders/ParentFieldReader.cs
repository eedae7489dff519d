namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders
{
	using System;
	using System.Collections.Generic;

	using DiscoveryPortal.Ixvaro;
	using DiscoveryPortal.Ixvaro.Document;
	using DiscoveryPortal.Ixvaro.Fields;

	/// <summary>
	/// Wraps a reader so that a child document returns its parent's value; results are cached per
	/// document id for this purpose, so one instance must see the whole run in order.
	/// </summary>
	internal sealed class ParentFieldReader : FieldReader
	{
		#region Constants and Fields

		/// <summary>
		/// The field reader.
		/// </summary>
		private readonly FieldReader fieldReader;

		/// <summary>
		/// The field values.
		/// </summary>
		private readonly Dictionary<IxvaroDocumentId, object> fieldValues = new Dictionary<IxvaroDocumentId, object>();

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ParentFieldReader" /> class.
		/// </summary>
		/// <param name="field">
		/// The field.
		/// </param>
		/// <param name="fieldReader">
		/// The field reader.
		/// </param>
		public ParentFieldReader(IxvaroFieldId field, FieldReader fieldReader)
			: base(field, fieldReader.Type)
		{
			this.fieldReader = fieldReader;
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// The read.
		/// </summary>
		/// <param name="document">
		/// The document.
		/// </param>
		/// <param name="ixvaroCase">
		/// The ixvaro case.
		/// </param>
		/// <returns>
		/// The field value.
		/// </returns>
		public override object Read(IxvaroExportDocument document, IxvaroCase ixvaroCase)
		{
			object value;
			// A ParentDocId of -1 marks a document with no parent; any other value means the
			// parent's value is used.
			if (ShouldUseParentValue(document))
			{
				value = this.GetParentFieldValue(document);
				this.fieldValues[document.Id] = value;
			}
			else
			{
				value = this.fieldReader.Read(document, ixvaroCase);

				// Reading the same top-level document twice makes Add throw.
				this.fieldValues.Add(document.Id, value);
			}

			return value;
		}

		#endregion

		#region Methods

		/// <summary>
		/// The should use parent value.
		/// </summary>
		/// <param name="document">
		/// The document.
		/// </param>
		/// <returns>
		/// The should use parent value.
		/// </returns>
		private static bool ShouldUseParentValue(IxvaroExportDocument document)
		{
			return !(document.ParentDocId == -1);
		}

		/// <summary>
		/// The get parent field value.
		/// </summary>
		/// <param name="document">
		/// The document.
		/// </param>
		/// <returns>
		/// The parent field value.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// Attempt made to get field value before the parent has been loaded.
		/// </exception>
		private object GetParentFieldValue(IxvaroExportDocument document)
		{
			// Parents must be read before their children, otherwise this throws.
			if (this.fieldValues.ContainsKey(document.ParentDocId) == false)
			{
				throw new InvalidOperationException(
					"Attempt made to get field value for family " + document.ParentId + " before the parent has been loaded.");
			}

			return this.fieldValues[document.ParentDocId];
		}

		#endregion
	}
}
