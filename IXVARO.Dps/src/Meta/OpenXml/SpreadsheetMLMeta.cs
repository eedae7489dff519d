/*
 * Finds tracked changes, hidden sheets and hidden rows or columns in SpreadsheetML parts. The
 * OpenXml base calls ProcessContentMetadata for each entry that matches the combined pattern, with
 * the reader on that part's root. The flags live on the document and carry over from one part to
 * the next, so once a flag is true, later parts of that kind are skipped.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace IXVARO.Dps.Meta.OpenXml
{
	public class SpreadsheetMLMeta : OpenXmlMetaBase
	{
		private const string Revisions = @"xl/revisions/revision.*\.xml";
		private const string Worksheets = @"xl/worksheets/sheet[0-9]*\.xml";
		private const string Workbook = @"xl/workbook\.xml";

		private readonly Regex _revisionMatch = new(Revisions);
		private readonly Regex _worksheetMatch = new(Worksheets);
		private readonly Regex _workbookMatch = new(Workbook);

		protected override Regex GetContentEntriesToProcess()
		{
			var regex =
				new Regex(Revisions + "|" + Worksheets + "|" + Workbook,
					RegexOptions.IgnoreCase);

			return regex;
		}

		protected override void ProcessContentMetadata(DpsDocument target, string pkgName, XmlReader reader, string endNode, MetadataFlags metadataFlag)
		{
			if (!metadataFlag.ExtendedMetadata)
				return;

			//If either flag is not assigned, then we need to set defaults.
			if (target.HasTrackedChanges == null)
			{
				// The first content part seen turns all three unknown flags into false, so a
				// workbook with no matches reports false rather than leaving them unset.
				target.HasTrackedChanges = false;
				target.HasHiddenSheets = false;
				target.HasHiddenRowsCols = false;
			}

			if (_revisionMatch.IsMatch(pkgName))
			{
				target.HasTrackedChanges = true;
				return;
			}

			//No need to continue, check to see if we've already found hidden rows, columns or sheets
			if ((_worksheetMatch.IsMatch(pkgName) && (target.HasHiddenRowsCols ?? false)) ||
				(_workbookMatch.IsMatch(pkgName) && (target.HasHiddenSheets ?? false)))
				return;

			// Steps past the node the caller left the reader on, which is the part root or
			// pkg:part that endNode names.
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

				var wasHidden = false;
				switch (reader.Name)
				{
					case "row":
					case "col":
						// Each row or col overwrites the flag with its own state, but the loop
						// returns on the first hidden one, so true is never overwritten. Only the
						// literal value "1" counts; a missing attribute counts as visible.
						var hiddenColsRows = reader.GetAttribute("hidden") ?? "0";
						wasHidden = (hiddenColsRows == "1");
						target.HasHiddenRowsCols = wasHidden;
						reader.Read();
						break;

					case "sheet":
						var state = reader.GetAttribute("state") ?? "";
						// The state value is compared ignoring case, so "VeryHidden" also counts,
						// while "visible" or a missing state leaves HasHiddenSheets false.
						wasHidden = (state.Equals("hidden", StringComparison.CurrentCultureIgnoreCase) ||
									  state.Equals("veryHidden", StringComparison.CurrentCultureIgnoreCase));
						target.HasHiddenSheets = wasHidden;
						reader.Read();
						break;

					default:
						reader.Read();
						break;
				}

				//break out if we found one, no reason to continue.
				if (wasHidden)
					return;
			}
		}
	}
}
