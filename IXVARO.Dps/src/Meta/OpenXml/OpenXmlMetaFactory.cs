/*
 * Picks the metadata reader for an OfficeCategory: Word, Excel and PowerPoint each get their own
 * reader, and every other value gets the generic one. The readers are built once per factory, and
 * the same instances are returned on every call.
 */
using IXVARO.FileIdentification;

namespace IXVARO.Dps.Meta.OpenXml
{
	public class OpenXmlMetaFactory
	{
		private readonly IMetadataFormat _word = new WordprocessingMLMeta();
		private readonly IMetadataFormat _excel = new SpreadsheetMLMeta();
		private readonly IMetadataFormat _powerpoint = new PresentationMLMeta();
		private readonly IMetadataFormat _other = new OpenXmlGenericMeta();

		public IMetadataFormat GetOpenXmlMetadataFormat(OfficeCategory officeType)
		{
			switch (officeType)
			{
				case OfficeCategory.Word:
					return _word;
				case OfficeCategory.Excel:
					return _excel;
				case OfficeCategory.PowerPoint:
					return _powerpoint;
				default:
					return _other;
			}
		}
	}
}
