namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders
{
	using DiscoveryPortal.Ixvaro;
	using DiscoveryPortal.Ixvaro.Document;
	using DiscoveryPortal.Ixvaro.Fields;
	using VELMELIA.Communicator.Fields;

	/// <summary>
	/// Reads the document's extracted text when full text is exported: the exported text file when
	/// there is one, else the text held on the document; without full text, or with no text, the
	/// value is null.
	/// </summary>
	internal sealed class ExtractedTextReader : FieldReader
	{
		private readonly bool includeFullText;

		public ExtractedTextReader(bool includeFullText)
			: base(IxvaroFieldIds.Text, typeof(ExtractedText))
		{
			this.includeFullText = includeFullText;
		}

		public override object Read(IxvaroExportDocument document, IxvaroCase ixvaroCase)
		{
			if (!includeFullText)
			{
				return null;
			}

			if (!string.IsNullOrEmpty(document.TextFilePath))
			{
				return ExtractedText.FromFile(document.TextFilePath);
			}

			return document.Text == null ? null : ExtractedText.InMemory(document.Text);
		}
	}
}
