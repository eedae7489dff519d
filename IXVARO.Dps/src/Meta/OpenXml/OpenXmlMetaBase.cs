using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Dps.Decryption;
using IXVARO.Dps.FormatHelpers;
using IXVARO.FileIdentification;

namespace IXVARO.Dps.Meta.OpenXml
{
	/// <summary>
	/// Reads OpenXml properties either from a zip package or from a flat XML file with pkg:part
	/// nodes, and lets subclasses scan content parts for extended flags.
	/// </summary>
	public abstract class OpenXmlMetaBase : MetadataMapperBase, IMetadataFormat
	{
		//MAGIC NUMBER GRAVEYARD
		//this date marks the time that excel processed a document.
		private static readonly DateTime ExcelMagicTimeStamp = new(2006, 9, 16, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Created or LastMod values equal to these per-application timestamps are rejected by
		/// IsValidDateTime below, alongside the general minimum date.
		/// </summary>
		private static readonly DateTime PowerPointMagicTimeStamp = new(2006, 8, 16, 0, 0, 0, DateTimeKind.Utc);
		//END OF GRAVEYARD

		protected OpenXmlMetaBase()
		{
		}

		#region OpenXml Property Entry Patterns
		/// <summary>
		/// Patterns are anchored only at the end, so a matching entry inside a subfolder is also
		/// treated as a property part.
		/// </summary>
		private static readonly Regex _appEntries = new Regex("docProps/app\\.xml$", RegexOptions.IgnoreCase);
		private static readonly Regex _coreEntries = new Regex("docProps/core\\.xml$", RegexOptions.IgnoreCase);
		/// <summary>
		/// Any entry under a folder whose file name starts with "comment" counts, so
		/// comment-related parts beyond the main comments part also set HasComments.
		/// </summary>
		private static readonly Regex _commentsEntries = new Regex(@".*/comment.*\.xml$", RegexOptions.IgnoreCase);
		private static readonly Regex _compoundEntries = new Regex(@".*/embeddings/.*", RegexOptions.IgnoreCase);
		#endregion

		#region OpenXmlFlatOpc Element and Attribute keys
		/// <summary>
		/// Shared by every reader; comments and whitespace are dropped so the element loops only
		/// see elements, text and end tags.
		/// </summary>
		private static readonly XmlReaderSettings _xmlReaderSettings = new()
		{
			IgnoreComments = true,
			IgnoreWhitespace = true,
			ValidationFlags = XmlSchemaValidationFlags.None
		};
		#endregion

		/// <summary>
		/// 	Extracts the metadata and assigns them to the target document. Attempts to extract document metadata
		/// 	in managed code, then if that fails falls back to the generic implementation.
		/// </summary>
		/// <param name = "target"> The document item to extract the metadata for.</param>
		/// <param name = "metadataFlags"></param>
		/// <param name = "buffer"></param>
		public void ExtractMetadata(DpsDocument target, MetadataFlags metadataFlags, byte[] buffer = null)
		{
			// When the mapper succeeds the package is still opened, but only to set IsCompound;
			// otherwise, or on an exception, the full package or XML read runs.
			try
			{
				//try the internal method first
				if (ExtractMetadataMapper(target, metadataFlags, buffer))
				{
					// Passing true skips content, core and app parts so values from the mapper are
					// not overwritten.
					ExtractMetadataUsingPackageOrXml(target, buffer, metadataFlags, true);
					return; //exit the method
				}
			}
			catch (Exception e)
			{
				VELMELIA.Logging.Log.Warning(
					"Failed to extract OpenXml document metadata.  Attempting to extract metadata from zipped XML.  Error: " +
					e.ToLogMessage());
			}

			//if we cant extraction the data from the properties then lets attempt to read it from the zip compoments
			ExtractMetadataUsingPackageOrXml(target, buffer, metadataFlags);
		}

		/// <summary>
		/// Determines encryption first because an encrypted OpenXml file is not a readable zip and
		/// must not be parsed.
		/// </summary>
		private void ExtractMetadataUsingPackageOrXml(DpsDocument target, byte[] buffer, MetadataFlags metadataFlags, bool setIsCompoundOnly = false)
		{
			if (target.IsEncrypted == null)
			{
				// Only computed when unknown, so a value set earlier by format detection is kept.
				target.IsEncrypted = IsEncrypted(target, buffer); //if not populated then determine flag
			}

			//never go any further for an encrypted doc.
			if (target.IsEncrypted ?? false)
			{
				// Encrypted documents keep whatever other properties they already had; HasComments
				// is not reset here.
				return;
			}

			//initialize to false.
			if (metadataFlags.ExtendedMetadata && !setIsCompoundOnly)
			{
				// Reset before the scan, since the scan only ever sets HasComments to true.
				target.HasComments = false;
			}

			// Opens either the working file or the supplied buffer; the stream is rewound after
			// the zip probe because the probe consumes header bytes.
			using (Stream stream = FileExtensions.OpenRead(target.WorkingFile, buffer, 8096))
			{
				bool isZip = ZipHelper.IsZip(stream);
				stream.Seek(0, SeekOrigin.Begin);

				//see if we are going down that compression path we know and love.
				if (isZip)
				{
					ExtractMetadataFromPackage(stream, target, metadataFlags, setIsCompoundOnly);
				}
				else
				{
					//if we cant open the zip file for what ever reason, I noticed occasionally fakes had complete openxml containers in them
					//just open the xml directly and hit the same nodes we would hit in the zip file, and try to get the metadata that way.
					ExtractMetadataFromXml(stream, target, metadataFlags, setIsCompoundOnly);
				}
			}
		}

		/// <summary>
		/// Each entry is checked against the buckets in order: content, core, app, comments; a
		/// match skips the remaining checks except that the compound check is reached only by
		/// non-matching entries or in compound-only mode.
		/// </summary>
		private void ExtractMetadataFromPackage(Stream fileStream, DpsDocument target, MetadataFlags metadataFlags, bool setIsCompoundOnly = false)
		{
			Regex contentEntries = GetContentEntriesToProcess();
			using var zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(fileStream);

			foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry e in zipFile)
			{
				if (!setIsCompoundOnly) //skip this stuff when dealing with compound docs..
				{
					//if the entry is in the content bucket
					if (contentEntries.IsMatch(e.Name))
					{
						using Stream s = zipFile.GetInputStream(e);
						using XmlReader reader = XmlReader.Create(s, _xmlReaderSettings);
						// Positions on the root element so reader.Name is that element and serves
						// as the end node for the part's loop.
						reader.MoveToContent();
						ProcessContentMetadata(target, e.Name, reader, reader.Name, metadataFlags);

						continue;
					}

					//if the entry is in the core bucket
					if (_coreEntries.IsMatch(e.Name))
					{
						using Stream s = zipFile.GetInputStream(e);
						using XmlReader reader = XmlReader.Create(s, _xmlReaderSettings);
						reader.MoveToContent();
						ProcessCoreMetadata(target, reader, reader.Name);

						continue;
					}

					//if the entry is in the app bucket
					if (_appEntries.IsMatch(e.Name))
					{
						using Stream s = zipFile.GetInputStream(e);
						using XmlReader reader = XmlReader.Create(s, _xmlReaderSettings);
						reader.MoveToContent();
						ProcessAppMetadata(target, reader, reader.Name, metadataFlags);
						continue;
					}

					//if the entry is in the comments bucket
					if (_commentsEntries.IsMatch(e.Name) && metadataFlags.ExtendedMetadata)
					{
						// An empty comments part still counts as having comments.
						target.HasComments = true; //no need to zip in and read it. just having the file here means stuff is there.
						continue;
					}
				}

				//if the entry is in the compound bucket
				//set the flag if we havent already found an instance of a compound file in the container
				if (_compoundEntries.IsMatch(e.Name))
				{
					// Any entry under an embeddings folder marks the document as containing
					// embedded objects; the flag is never reset to false here.
					target.IsCompound = true;
				}
			}
		}

		/// <summary>
		/// Handles flat OPC XML, where each package part is a pkg:part element named by pkg:name
		/// instead of a zip entry.
		/// </summary>
		private void ExtractMetadataFromXml(Stream fileStream, DpsDocument target, MetadataFlags metadataFlags, bool setIsCompoundOnly)
		{
			Regex contentEntries = GetContentEntriesToProcess();

			try
			{
				using (XmlReader reader = XmlReader.Create(fileStream, _xmlReaderSettings))
				{
					// Skips past the XML declaration to the first node before scanning for parts.
					reader.Read();

					while (!reader.EOF)
					{
						if (reader.NodeType != XmlNodeType.Element)
						{
							reader.Read();
							continue;
						}

						//look for the package nodes we want to stop at.
						if (reader.Name != "pkg:part")
						{
							reader.Read();
							continue;
						}

						//extract the name
						string name = reader.GetAttribute("pkg:name") ?? "";

						// In compound-only mode the parts are only checked for embeddings,
						// matching the zip path.
						if (!setIsCompoundOnly)
						{
							//if it matches any these names, then extract meta data from that node!

							if (contentEntries.IsMatch(name))
							{
								ProcessContentMetadata(target, name, reader, reader.Name, metadataFlags);
							}
							//docprops/core
							else if (_coreEntries.IsMatch(name))
							{
								// Core processing starts at the part's coreProperties root and stops
								// at its closing tag, so every property inside it is visited.
								if (reader.ReadToDescendant("cp:coreProperties"))
								{
									ProcessCoreMetadata(target, reader, reader.Name);
								}
							}
							//docprops/app
							else if (_appEntries.IsMatch(name))
							{
								ProcessAppMetadata(target, reader, reader.Name, metadataFlags);
							}
							else if (_commentsEntries.IsMatch(name) && metadataFlags.ExtendedMetadata)
							{
								target.HasComments = true;
							}
						}

						//set the flag if we havent already found an instance of a compound file in the container
						if (_compoundEntries.IsMatch(name))
						{
							target.IsCompound = true;
						}

						// Moves to the next part; if a processor already consumed past the current
						// part's end this may skip nothing or land on the next one.
						reader.ReadToFollowing("pkg:part");
					}
				}
			}
			catch (XmlException)
			{
				//if this is just an xml doc, then this part is going to throw as it sees the xml declatation.  
			}
		}

		#region Virtual Overrides
		/// <summary>
		/// The base pattern is not expected to match real part names, so the generic reader
		/// processes no content parts.
		/// </summary>
		protected virtual Regex GetContentEntriesToProcess()
		{
			return new("xxxxx"); //in the base class, there are no content entires to process.
		}

		/// <summary>
		/// Walks elements until the end tag named endNode, reading only Template, Company and
		/// Application; ReadElementContentAsString already advances past the element, so no extra
		/// Read follows.
		/// </summary>
		protected virtual void ProcessAppMetadata(DpsDocument target, XmlReader reader, string endNode, MetadataFlags metadataFlags)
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
					default:
						reader.Read();
						break;
				}
			}
		}

		protected virtual void ProcessContentMetadata(DpsDocument target, string pkgName, XmlReader reader, string endNode, MetadataFlags metadataFlag)
		{
		}
		#endregion

		/// <summary>
		/// Reads Dublin Core and core-properties elements until endNode; each element's content is
		/// read up front, which also advances the reader.
		/// </summary>
		private void ProcessCoreMetadata(DpsDocument target, XmlReader reader, string endNode)
		{
			//flags used for more robust date time parsing
			bool setCreated = false;
			// Created and LastMod are tracked together so each update can take the other date into
			// account.
			bool setLastMod = false;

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

				string elementName = reader.Name;
				string content = reader.ReadElementContentAsString();
				switch (elementName)
				{
					case "dc:title":
						target.Title = content;
						break;
					case "dc:creator":
						target.Author = content;
						break;
					case "cp:lastModifiedBy":
						target.LastAuthor = content;
						break;
					case "dc:description":
						target.Comments = content;
						break;
					case "dc:subject":
						target.Subject = content;
						break;
					case "cp:keywords":
						target.Keywords = content;
						break;
					case "cp:category":
						target.Categories = content;
						break;
					case "cp:revision":
						if (!int.TryParse(content, out int rev))
						{
							// An unparsable revision leaves the previous value; continue is safe
							// because the content was already consumed.
							continue;
						}
						target.Revision = rev;
						break;
					case "dcterms:modified":
						// The result records whether LastMod was accepted, and is passed to the
						// Created update that may come after it.
						setLastMod = UpdateDocLastMod(content, target, setCreated);
						break;
					case "cp:lastPrinted":
						if (!ParseAndValidateDateTime(content, target, "LastPrint", out DateTime lastPrint))
						{
							continue;
						}
						target.LastPrint = lastPrint;
						break;
					case "dcterms:created":
						setCreated = UpdateDocCreated(content, target, setLastMod);
						break;
					default:
						break;
				}
			}
		}

		//intercept the minimum supported date checking to filter out the magic numbers
		protected override bool IsValidDateTime(DpsDocument target, string fieldName, DateTime dateTime)
		{
			bool timestampNotSupported;

			switch (target.OfficeCategory)
			{
				case OfficeCategory.Excel:
					timestampNotSupported = dateTime == ExcelMagicTimeStamp && (fieldName == "Created" || fieldName == "LastMod");
					break;
				case OfficeCategory.PowerPoint:
					timestampNotSupported = dateTime == PowerPointMagicTimeStamp && (fieldName == "Created" || fieldName == "LastMod");
					break;
				default:
					timestampNotSupported = false;
					break;
			}

			if (timestampNotSupported)
			{
				return false;
			}

			return dateTime >= OfficeDocMinDate;
		}

		/// <summary>
		/// With no decryption format for the file type the document is reported as not encrypted; a
		/// buffer takes priority over the working file.
		/// </summary>
		private static bool IsEncrypted(DpsDocument target, byte[] buffer)
		{
			var decMan = new DecryptionProvider();
			IDecryptionFormat firstOrDefault = decMan.GetDecryptionFormat(target.FileCat, target.FileType, target.OfficeCategory);
			if (firstOrDefault == null)
			{
				return false;
			}
			return (buffer == null ? firstOrDefault.IsEncrypted(target.WorkingFile) : firstOrDefault.IsEncrypted(buffer));
		}
	}
}
