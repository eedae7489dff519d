/*
 * Flags tracked changes in WordprocessingML by scanning the body, footnotes, endnotes, headers and
 * footers for any element from a fixed list of revision-markup names. It does nothing unless
 * ExtendedMetadata is set. Once a part sets HasTrackedChanges, every later part returns without
 * being read.
 */
using System.Text.RegularExpressions;
using System.Xml;

namespace IXVARO.Dps.Meta.OpenXml
{
	public class WordprocessingMLMeta : OpenXmlMetaBase
	{
		protected override Regex GetContentEntriesToProcess()
		{
			return new(@"word/document\.xml$|word/footnotes\.xml$|word/endnotes\.xml$|word/header[0-9]*\.xml$|word/footer[0-9]*\.xml$", RegexOptions.IgnoreCase);
		}

		protected override void ProcessContentMetadata(DpsDocument target, string pkgName, XmlReader reader, string endNode, MetadataFlags metadataFlag)
		{
			if (!metadataFlag.ExtendedMetadata)
			{
				return;
			}

			// An unknown flag becomes false on the first content part, so documents without
			// revision markup report false.
			if (target.HasTrackedChanges == null)
			{
				target.HasTrackedChanges = false;
			}
			if (target.HasTrackedChanges ?? false)
			{
				return;
			}

			reader.Read();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == endNode)
				{
					break;
				}

				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Read();
					continue;
				}

				// Matching uses the prefixed name exactly as written in the part, so only elements
				// with the w prefix are recognised.
				switch (reader.Name)
				{
					case "w:del":
					case "w:ins":
					case "w:delInstrText":
					case "w:sectPrChange":
					case "w:delText":
					case "w:cellDel":
					case "w:cellIns":
					case "w:moveTo":
					case "w:moveToRangeEnd":
					case "w:moveToRangeStart":
					case "w:moveFromRangeEnd":
					case "w:moveFrom":
					case "w:moveFromRangeStart":
					case "w:rPrChange":
					case "w:pPrChange":
					case "w:cellMerge":
					case "w:tblGridChange":
					case "w:tblPrExChange":
					case "w:tcPrChange":
					case "w:trPrChange":
					case "w:tblPrChange":
					case "w:numberingChange":
						target.HasTrackedChanges = true;
						return;
				}

				reader.Read();
			}
		}
	}
}
