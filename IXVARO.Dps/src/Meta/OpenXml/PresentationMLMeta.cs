using System;
using System.Text.RegularExpressions;
using System.Xml;
using VELMELIA.Logging;

namespace IXVARO.Dps.Meta.OpenXml
{
	/// <summary>
	/// Adds PowerPoint flags: speaker notes from notes-slide parts and hidden slides from slide
	/// show attributes or app.xml.
	/// </summary>
	public class PresentationMLMeta : OpenXmlMetaBase
	{
		private const string SpeakerNotes = @"ppt/notesSlides/notesSlide[0-9]*\.xml";
		private const string Slides = @"ppt/slides/slide[0-9]*\.xml";

		private readonly Regex _notesMatch = new(SpeakerNotes);
		private readonly Regex _slidesMatch = new(Slides);

		protected override Regex GetContentEntriesToProcess()
		{
			return new(@"ppt/notesSlides/notesSlide[0-9]*\.xml|ppt/slides/slide[0-9]*\.xml", RegexOptions.IgnoreCase);
		}

		protected override void ProcessContentMetadata(DpsDocument target, string pkgName, XmlReader reader, string endNode, MetadataFlags metadataFlag)
		{
			if (!metadataFlag.ExtendedMetadata)
			{
				return;
			}

			//If either flag is not assigned, then we need to set defaults.
			if (target.HasTrackedChanges == null)
			{
				target.HasHiddenSlides = false;
				target.HasSpeakerNotes = false;
				target.HasTrackedChanges = false;
			}

			// A notes-slide part's presence alone means speaker notes exist, so its XML is not
			// read.
			if (_notesMatch.IsMatch(pkgName))
			{
				target.HasSpeakerNotes = true;
				return;
			}

			//No need to continue, check to see if we've already found a hidden slide
			if (_slidesMatch.IsMatch(pkgName))
			{
				if (target.HasHiddenSlides ?? false)
				{
					return;
				}
			}

			// The scan starts on the current node, because in a package entry that is the p:sld
			// root that carries the show attribute.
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
				if (reader.Name == "p:sld")
				{
					// A missing show attribute is treated as "1", so only show="0" sets
					// HasHiddenSlides.
					string hiddenStatus = reader.GetAttribute("show") ?? "1";
					wasHidden = (hiddenStatus == "0");
					// Later slides overwrite the flag, so a hidden slide found earlier can be
					// cleared by a visible one only if scanning continued; the early returns
					// prevent that.
					target.HasHiddenSlides = wasHidden;
					reader.Read();
				}
				else
				{
					reader.Read();
				}

				//break out if we found one, no reason to continue.
				if (wasHidden)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Same app.xml fields as the base, plus HiddenSlides, where any positive count marks
		/// hidden slides.
		/// </summary>
		protected override void ProcessAppMetadata(DpsDocument target, XmlReader reader, string endNode, MetadataFlags metadataFlag)
		{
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

				try
				{
					switch (reader.Name)
					{
						case "Template":
							target.Template = reader.ReadElementContentAsString();
							break;
						case "Company":
							target.Company = reader.ReadElementContentAsString();
							break;
						case "Application":
							target.Program = reader.ReadElementContentAsString();
							break;
						case "HiddenSlides":
							//if we don't want the info, or we've already found hidden slides, move along.
							if ((!metadataFlag.ExtendedMetadata) || (target.HasHiddenSlides ?? false))
							{
								reader.Read();
								break;
							}
							// A non-numeric count leaves the flag unchanged; the element is
							// already consumed by the read.
							if (!int.TryParse(reader.ReadElementContentAsString(), out int hiddenSlides))
							{
								break;
							}
							target.HasHiddenSlides = (hiddenSlides > 0);
							break;
						default:
							reader.Read();
							break;
					}
				}
				catch (Exception e)
				{
					Log.Error("Error assigning PresentationML metadata fields from appnode for " + target.FullPath + ". " + e.ToLogMessage());
					// Rethrown after logging so the caller's fallback path still runs.
					throw;
				}
			}
		}
	}
}
