/*
 * Reads a tag's value from an export document by the tag's field id, declared to the base reader
 * as a nullable boolean.
 */
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro;
using DiscoveryPortal.Ixvaro.Fields;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders;
internal sealed class TagFieldReader : FieldReader
{
	private readonly IxvaroFieldId tagFieldId;

	public TagFieldReader(IxvaroFieldId tagFieldId)
		: base(tagFieldId, typeof(bool?))
	{
		this.tagFieldId = tagFieldId;
	}

	public override object Read(IxvaroExportDocument document, IxvaroCase ixvaroCase)
		=> document.TagFields[tagFieldId];
}
