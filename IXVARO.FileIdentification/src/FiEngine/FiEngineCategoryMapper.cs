using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.FileIdentification.Verifiers;

namespace IXVARO.FileIdentification.FiEngine
{
	/// <summary>
	/// Maps engine file type ids to FileCategory and OfficeCategory. With a file name (and optional
	/// buffer) the hit is double-checked: compressed tars are told by their name, ambiguous types
	/// (PDF portfolio, UFDR, Office variants, loose mail and mail stores, segmented images) are
	/// confirmed by the format verifiers, and a failed verification drops the category.
	/// </summary>
	internal class FiEngineCategoryMapper : IFileTypeMapper
	{
		/// <summary>
		/// Built once when the type loads. MapFileCategory scans this map directly, and
		/// GetFileCatFileIds hands out copies of it.
		/// </summary>
		private static readonly Dictionary<FileCategory, HashSet<int>> _fileCatFileIds = BuildFileCatFileIds();

		/// <summary>
		/// The map holds factories, so every Verify call gets a fresh verifier. Verify looks a
		/// category up with the indexer, so a category with no entry throws, and that exception is
		/// read as not verified.
		/// </summary>
		private static readonly Dictionary<FileCategory, Func<IFileTypeVerifier>> _verifiers = new Dictionary<FileCategory, Func<IFileTypeVerifier>>
		{
			{ FileCategory.MailFileMsg, () => new MsgVerifier() },
			{ FileCategory.MailFileMime, () => new MimeVerifier() },
			{ FileCategory.Ics, () => new IcsVerifier() },
			{ FileCategory.Mbox, () => new MbxVerifier() },
			{ FileCategory.Dbx, () => new DbxVerifier() },
			{ FileCategory.Pk, () => new ZipVerifier() },
			{ FileCategory.Ufdr, () => new UfdrVerifier() },
			{ FileCategory.PdfPortfolio, () => new PdfVerifier() },
			{ FileCategory.ForensicImageSegmentFile, () => new SegmentedFileVerifier() },
		};

		/// <summary>
		/// Keyed by the office category that MapOfficeCategory gives the engine id. Access,
		/// InfoPath, Publisher and None have no entry, so those hits keep the engine's answer.
		/// </summary>
		private static readonly Dictionary<OfficeCategory, Func<IFileTypeVerifier2>> _officeVerifiers = new Dictionary<OfficeCategory, Func<IFileTypeVerifier2>>
		{
			{ OfficeCategory.Word, () => new MsWordVerifier() },
			{ OfficeCategory.Excel, () => new MsExcelVerifier() },
			{ OfficeCategory.PowerPoint, () => new MsPowerPointVerifier() },
			{ OfficeCategory.Project, () => new MsProjectVerifier() },
			{ OfficeCategory.Visio, () => new MsVisioVerifier() },
		};

		/// <summary>
		/// Categories whose hit is kept only when its verifier confirms it.
		/// </summary>
		private static readonly FileCategory[] _verifiedCategories = { FileCategory.MailFileMsg, FileCategory.MailFileMime, FileCategory.Ics, FileCategory.Mbox, FileCategory.Dbx, FileCategory.Ufdr };

		/// <summary>
		/// Categories that a file the engine left uncategorised may still get from its extension,
		/// when the verifier confirms it.
		/// </summary>
		private static readonly FileCategory[] _extensionCategories = { FileCategory.MailFileMime, FileCategory.Ics, FileCategory.Mbox, FileCategory.Dbx, FileCategory.ForensicImageSegmentFile };

		/// <summary>
		/// Each set is copied as well as the dictionary, so a caller that edits the result never
		/// changes the shared static map.
		/// </summary>
		public Dictionary<FileCategory, HashSet<int>> GetFileCatFileIds()
		{
			return _fileCatFileIds.ToDictionary(kvp => kvp.Key, kvp => new HashSet<int>(kvp.Value));
		}

		/// <summary>
		/// This overload uses the engine id alone, with no verification.
		/// </summary>
		public void MapItem(FileTypeIdentificationResult item)
		{
			// File category and office category are mapped independently. For example, an
			// OfficeXml id can also get OfficeCategory.PowerPoint.
			item.FileCategory = MapFileCategory(item.FileType);
			item.OfficeCategory = MapOfficeCategory(item.FileType);
		}

		/// <summary>
		/// The plain mapping runs first because the switch below reads the category it sets. A null
		/// or empty path keeps that result. The buffer may be null; it is passed unchanged to the
		/// verifiers.
		/// </summary>
		public void MapItem(FileTypeIdentificationResult item, string filePath, byte[] buffer = null)
		{
			MapItem(item);
			if (string.IsNullOrEmpty(filePath))
			{
				return;
			}

			// The extension category is only read by the compressed, Pk and None branches.
			var extensionCategory = FileCategoryExtensions.MapExtension(filePath);
			// Each result is corrected at most once. A retyped result does not go through the
			// switch again.
			switch (item.FileCategory)
			{
				case FileCategory.Gz:
				case FileCategory.Bz2:
				case FileCategory.Z:
					// A compressed tar is known by its name only: "a.tar.gz" is TarGz, "a.gz" stays Gz.
					if (extensionCategory.IsCompressedTarCat())
					{
						item.FileCategory = extensionCategory;
					}
					break;

				case FileCategory.Pdf:
					// The portfolio type comes only from this check. If verification fails or
					// throws, the result stays plain Pdf.
					if (Verify(FileCategory.PdfPortfolio, filePath, buffer))
					{
						Retype(item, WellKnownFileType.PdfPortfolio, FileCategory.PdfPortfolio);
					}
					break;

				case FileCategory.Pk:
					// The name and the content must both agree. A zip named as a UFDR that fails
					// verification stays Pk, and a UFDR-shaped zip with another name also stays
					// Pk.
					if (extensionCategory == FileCategory.Ufdr && Verify(FileCategory.Ufdr, filePath, buffer))
					{
						Retype(item, WellKnownFileType.UniversalForensicExtractionDeviceReport, FileCategory.Ufdr);
					}
					break;

				case FileCategory.OfficeBin:
				case FileCategory.OfficeXml:
					// item.OfficeCategory was set by MapItem above, so the verifier chosen belongs
					// to the engine's own office family.
					if (_officeVerifiers.TryGetValue(item.OfficeCategory, out var create))
					{
						var verifier = create();
						bool verified;
						try
						{
							verified = verifier.Verify(filePath, buffer);
						}
						catch (Exception)
						{
							// A verifier that cannot read the file leaves the engine's answer.
							verified = false;
						}
						// The result is retyped only when the verifier reports a different id. A
						// verifier that confirms the engine's id leaves the result untouched.
						// Unlike the default branch, a failed check here keeps the engine's
						// category.
						if (verified && verifier.VerifiedFileType != item.FileType)
						{
							Retype(item, verifier.VerifiedFileType, verifier.VerifiedCategory);
						}
					}
					break;

				case FileCategory.None:
					// Only files the engine left uncategorised can be rescued by their extension.
					// A segment file gets its own extended id. The other categories change only
					// FileCategory, so FileType keeps the engine's id, which itself maps to None.
					if (_extensionCategories.Contains(extensionCategory) && Verify(extensionCategory, filePath, buffer))
					{
						if (extensionCategory == FileCategory.ForensicImageSegmentFile)
						{
							Retype(item, WellKnownFileType.RawForensicImageSegment, extensionCategory);
						}
						else
						{
							item.FileCategory = extensionCategory;
						}
					}
					break;

				default:
					// In this branch verification can only demote a hit. Categories outside
					// _verifiedCategories, such as PdfPortfolio or ForensicImageSegmentFile, keep
					// the engine's answer without a check.
					if (_verifiedCategories.Contains(item.FileCategory) && !Verify(item.FileCategory, filePath, buffer))
					{
						// A UFDR that is no UFDR is still a zip.
						item.FileCategory = item.FileCategory == FileCategory.Ufdr ? FileCategory.Pk : FileCategory.None;
					}
					break;
			}
		}

		/// <summary>
		/// Any exception, including one from a category with no factory, counts as not verified.
		/// </summary>
		private static bool Verify(FileCategory category, string filePath, byte[] buffer)
		{
			try
			{
				return _verifiers[category]().Verify(filePath, buffer);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Sets a verified type on the result, with its own description, MIME type and extension.
		/// </summary>
		private static void Retype(FileTypeIdentificationResult item, int fileType, FileCategory category)
		{
			// The office category is recomputed from the new id so that it always matches the new
			// type.
			item.FileType = fileType;
			item.FileCategory = category;
			item.OfficeCategory = MapOfficeCategory(fileType);
			// A new FileTypeDescriptions is built on every retype, with its own engine and empty
			// caches. GetFileTypeDescription throws for a positive id missing from the static name
			// cache, so fileType must be a known id.
			var desc = new FileTypeDescriptions().GetDescriptionStruct(fileType);
			item.FileTypeDescription = FileTypeDescriptions.GetFileTypeDescription(fileType);
			item.MimeType = desc.MimeType;
			// The first listed extension becomes the active one, and a type with no extensions
			// gets an empty string. For example, a segment file gets "002".
			item.FileTypeActiveExtension = desc.Extensions != null && desc.Extensions.Length > 0 ? desc.Extensions[0] : string.Empty;
		}

		/// <summary>
		/// An id found in no set, including 0, gives None.
		/// </summary>
		private static FileCategory MapFileCategory(int fileType)
		{
			// Categories are scanned in the order they were added, so an id listed twice takes the first.
			foreach (var kvp in _fileCatFileIds)
			{
				if (kvp.Value.Contains(fileType))
				{
					return kvp.Key;
				}
			}
			return FileCategory.None;
		}

		/// <summary>
		/// The tests run top-down, so an id that passes two of them takes the earlier family. Ids
		/// covered by none of them, such as the Odf ids, give None.
		/// </summary>
		private static OfficeCategory MapOfficeCategory(int fileType)
		{
			if (fileType.IsWord() || fileType == WellKnownFileType.MsWord972003Template)
				return OfficeCategory.Word;
			if (fileType.IsExcel() || fileType == WellKnownFileType.MsExcel20072010AddInsMacros)
				return OfficeCategory.Excel;
			if (fileType.IsPowerPoint() || fileType == WellKnownFileType.MsPowerPoint20072010AddInsMacros
				|| fileType == WellKnownFileType.MsPowerPoint20072010TemplateMacros
				|| fileType == WellKnownFileType.MsPowerPoint20072010SlidesOpenXml
				|| fileType == WellKnownFileType.MsPowerPoint20072010SlidesMacrosOpenXml)
				return OfficeCategory.PowerPoint;
			if (fileType == WellKnownFileType.MsProject || fileType == WellKnownFileType.MsProjectAnsi)
				return OfficeCategory.Project;
			if (fileType == WellKnownFileType.MsVisio2 || fileType == WellKnownFileType.MsVisio34
				|| fileType == WellKnownFileType.MsVisioWorkspace || fileType == WellKnownFileType.MsVisio2013OpenXml)
				return OfficeCategory.Visio;
			if (fileType == WellKnownFileType.MsAccess)
				return OfficeCategory.Access;
			if (fileType == WellKnownFileType.MsInfoPathDocument)
				return OfficeCategory.InfoPath;
			if (fileType == WellKnownFileType.MsPublisher)
				return OfficeCategory.Publisher;
			return OfficeCategory.None;
		}

		private static Dictionary<FileCategory, HashSet<int>> BuildFileCatFileIds()
		{
			var map = new Dictionary<FileCategory, HashSet<int>>();
			// Add replaces any earlier set, so calling it twice for one category keeps only the
			// last ids. The order of the calls is the scan order used by MapFileCategory.
			void Add(FileCategory cat, params int[] ids) => map[cat] = new HashSet<int>(ids);

			// An id should be listed in one category only. If it appears twice, the category added
			// first wins.
			Add(FileCategory.OfficeBin,
				WellKnownFileType.MsWord972003Ole, WellKnownFileType.MsWord972003Template, WellKnownFileType.MsWordForDos,
				WellKnownFileType.MsWordForMac, WellKnownFileType.MsWordForMacMacBinary, WellKnownFileType.MsWordForOs2,
				WellKnownFileType.MsWordPreOle, WellKnownFileType.MsWordXml, WellKnownFileType.MsExcelOle,
				WellKnownFileType.MsExcelMacBinary, WellKnownFileType.MsExcelXml, WellKnownFileType.MsPowerPointSlidesOle,
				WellKnownFileType.MsPowerPointSlidesXml, WellKnownFileType.MsPowerPointSlidesMacBinary,
				WellKnownFileType.MsProject, WellKnownFileType.MsProjectAnsi, WellKnownFileType.MsPublisher,
				WellKnownFileType.MsVisio2, WellKnownFileType.MsVisio34, WellKnownFileType.MsVisioWorkspace,
				WellKnownFileType.MsAccess, WellKnownFileType.MsOfficeBinder, WellKnownFileType.MsOneNoteNote,
				WellKnownFileType.MsInfoPathDocument, WellKnownFileType.MsOfficeDocumentXml);
			Add(FileCategory.Pdf,
				WellKnownFileType.AdobePdf, WellKnownFileType.AdobePdfA, WellKnownFileType.AdobePdfA1A, WellKnownFileType.AdobePdfA1B,
				WellKnownFileType.AdobePdfA2A, WellKnownFileType.AdobePdfA2B, WellKnownFileType.AdobePdfA2U, WellKnownFileType.AdobePdfA3A,
				WellKnownFileType.AdobePdfA3B, WellKnownFileType.AdobePdfA3U, WellKnownFileType.AdobePdfE, WellKnownFileType.AdobePdfE1,
				WellKnownFileType.AdobePdfUa, WellKnownFileType.AdobePdfVt, WellKnownFileType.AdobePdfVt1, WellKnownFileType.AdobePdfVt2,
				WellKnownFileType.AdobePdfVt2S, WellKnownFileType.AdobePdfMacBinary, WellKnownFileType.AdobePdfX, WellKnownFileType.AdobePdfX1A,
				WellKnownFileType.AdobePdfX3, WellKnownFileType.AdobePdfX4, WellKnownFileType.AdobePdfX4P, WellKnownFileType.AdobePdfX5,
				WellKnownFileType.AdobePdfX5G, WellKnownFileType.AdobePdfX5N, WellKnownFileType.AdobePdfX5Pg, WellKnownFileType.AdobePdfv1_1,
				WellKnownFileType.AdobePdfv1_2, WellKnownFileType.AdobePdfv1_3, WellKnownFileType.AdobePdfv1_4, WellKnownFileType.AdobePdfv1_5,
				WellKnownFileType.AdobePdfv1_6, WellKnownFileType.AdobePdfv1_7, WellKnownFileType.AdobePdfX1_1999, WellKnownFileType.AdobePdfX1_2001,
				WellKnownFileType.AdobePdfX2, WellKnownFileType.AdobePdfX1a_2003, WellKnownFileType.AdobePdfX3_2003);
			Add(FileCategory.Odf,
				WellKnownFileType.OpenDocumentChart, WellKnownFileType.OpenDocumentChartTemplate, WellKnownFileType.OpenDocumentFormula,
				WellKnownFileType.OpenDocumentFormulaTemplate, WellKnownFileType.OpenDocumentGraphics, WellKnownFileType.OpenDocumentGraphicsTemplate,
				WellKnownFileType.OpenDocumentImage, WellKnownFileType.OpenDocumentImageTemplate, WellKnownFileType.OpenDocumentOffice,
				WellKnownFileType.OpenDocumentPresentation, WellKnownFileType.OpenDocumentPresentationTemplate, WellKnownFileType.OpenDocumentSpreadsheet,
				WellKnownFileType.OpenDocumentSpreadsheetTemplate, WellKnownFileType.OpenDocumentText, WellKnownFileType.OpenDocumentTextMaster,
				WellKnownFileType.OpenDocumentTextTemplate, WellKnownFileType.OpenDocumentTextWeb, WellKnownFileType.OpenOfficeDatabase,
				WellKnownFileType.OpenOfficeDrawingAndTemplate, WellKnownFileType.OpenOfficeMathFormula, WellKnownFileType.OpenOfficePresentationAndTemplate,
				WellKnownFileType.OpenOfficeSpreadsheetAndTemplate, WellKnownFileType.OpenOfficeTextAndTemplate);
			Add(FileCategory.OfficeXml,
				WellKnownFileType.MsWord20072010MacrosTemplate, WellKnownFileType.MsWord20072010OpenXml, WellKnownFileType.MsWord20072010Template,
				WellKnownFileType.MsWord20072010WithMacros, WellKnownFileType.MsExcel20072010MacrosTemplate, WellKnownFileType.MsExcel20072010OpenXml,
				WellKnownFileType.MsExcel20072010Template, WellKnownFileType.MsExcel20072010WithMacros, WellKnownFileType.MsExcelOpenXmlBinary,
				WellKnownFileType.MsExcel20072010AddInsMacros, WellKnownFileType.MsPowerPoint20072010OpenXml, WellKnownFileType.MsPowerPoint20072010Slides,
				WellKnownFileType.MsPowerPoint20072010SlidesMacros, WellKnownFileType.MsPowerPoint20072010Template, WellKnownFileType.MsPowerPoint20072010WithMacros,
				WellKnownFileType.MsPowerPoint20072010AddInsMacros, WellKnownFileType.MsPowerPoint20072010TemplateMacros,
				WellKnownFileType.MsPowerPoint20072010SlidesOpenXml, WellKnownFileType.MsPowerPoint20072010SlidesMacrosOpenXml,
				WellKnownFileType.MsVisio2013OpenXml, WellKnownFileType.MsOfficeDataOpenXml, WellKnownFileType.MsOneNoteNoteXml,
				WellKnownFileType.MsEncryptedStructuredStorageObject);
			// A hit in this category is still checked by MsgVerifier in the default branch, and
			// falls to None if the check fails.
			Add(FileCategory.MailFileMsg, WellKnownFileType.MsOutlookMessage, WellKnownFileType.MsOutlookFormTemplate);
			Add(FileCategory.MailFileMime,
				WellKnownFileType.AppleEmailMessage, WellKnownFileType.OpenWebMailEmailMessage, WellKnownFileType.EarthlinkEmailMessage,
				WellKnownFileType.PkcsNo7SecureMimeMessage, WellKnownFileType.EudoraEmailMessage, WellKnownFileType.EvolutionEmailMessage,
				WellKnownFileType.MsOutlookExpressEmailMessage, WellKnownFileType.GroupWiseMessage, WellKnownFileType.HordeImpEmailMessage,
				WellKnownFileType.HotmailEmailMessage, WellKnownFileType.MsMailEmailMessage, WellKnownFileType.MuttEmailMessage,
				WellKnownFileType.NetscapeEmailMessage, WellKnownFileType.InternetMessage, WellKnownFileType.InternetMessageMime,
				WellKnownFileType.InternetMessageUuEncoded, WellKnownFileType.PineEmailMessage, WellKnownFileType.ThunderbirdEmailMessage,
				WellKnownFileType.YahooEmailMessage, WellKnownFileType.TheBatEmailMessage, WellKnownFileType.GlobalMessageExchangeEmailMessage,
				WellKnownFileType.GmailEmailMessage, WellKnownFileType.MsOfficeOutlook2003EmailMessage, WellKnownFileType.MsOutlook2000ImoEmailMessage);
			Add(FileCategory.OutlookStore,
				WellKnownFileType.MsOutlookOst972002, WellKnownFileType.MsOutlookOst20032010, WellKnownFileType.MsOutlookOst2013,
				WellKnownFileType.MsOutlookPst20032007, WellKnownFileType.MsOutlookPst972002);
			Add(FileCategory.LotusNotesStore, WellKnownFileType.LotusNotesDbStorageFacility);
			Add(FileCategory.Pk,
				WellKnownFileType.PkZipArchive, WellKnownFileType.PkZipArchiveMacBinary, WellKnownFileType.PkZipEncryptedArchive,
				WellKnownFileType.PkZipSelfExtractingArchive, WellKnownFileType.WinZipArchiveAdvanced, WellKnownFileType.WinZipEncryptedArchive,
				WellKnownFileType.WinZipSelfExtractingArchive, WellKnownFileType.JarCompressedArchive, WellKnownFileType.JarCsCompressedArchive,
				WellKnownFileType.JavaArchive);
			Add(FileCategory.Rar, WellKnownFileType.RarCompressedArchive, WellKnownFileType.RarSelfExtractingArchive);
			Add(FileCategory.Tar, WellKnownFileType.TapeArchiveFile, WellKnownFileType.GnuTarArchive, WellKnownFileType.OpengroupPosixTarArchive);
			// Compressed tars have no engine ids of their own: MapItem tells them by name.
			Add(FileCategory.TarBz2); Add(FileCategory.TarGz); Add(FileCategory.TarZ);
			Add(FileCategory.Gz, WellKnownFileType.GzipUnixArchive);
			Add(FileCategory.Bz2, WellKnownFileType.BzipArchiveV1, WellKnownFileType.BzipArchiveV2);
			Add(FileCategory.Z, WellKnownFileType.UnixCompressArchive);
			Add(FileCategory.Mbox, WellKnownFileType.BerkeleyUnixMailbox, WellKnownFileType.EudoraMailbox, WellKnownFileType.MbxMailFolder);
			Add(FileCategory.Dbx, WellKnownFileType.MsOutlookExpressDatabase, WellKnownFileType.MsOutlookExpressMailbox);
			Add(FileCategory.SevenZip,
				WellKnownFileType.SevenZipArchive, WellKnownFileType.SevenZipSelfExtractingArchive, WellKnownFileType.LzmaCompressedArchive,
				WellKnownFileType.MsWindowsCabinetArchive, WellKnownFileType.MsWindowsCabinetArchiveMacBinary, WellKnownFileType.LzArchive,
				WellKnownFileType.LzipArchive);
			Add(FileCategory.EncaseImage, WellKnownFileType.EnCaseEvidenceSegment, WellKnownFileType.EnCaseEvidenceSegmentV2);
			Add(FileCategory.RawForensicImage,
				WellKnownFileType.FloppyDiskImageMbrFat12, WellKnownFileType.FloppyDiskImageMbrFat16, WellKnownFileType.HardDiskImageMbrFat12,
				WellKnownFileType.HardDiskImageMbrFat16, WellKnownFileType.HardDiskImageMbrFat32, WellKnownFileType.HardDiskImageMbrLinux,
				WellKnownFileType.HardDiskImageMbrNtfs, WellKnownFileType.HardDiskImageMbrSysLinux, WellKnownFileType.HardDiskImageMbr,
				WellKnownFileType.GhostDiskBackupDos, WellKnownFileType.HardDiskImageGeneral);
			// The engine does not report this id on its own. MapItem sets it when a file's
			// extension and SegmentedFileVerifier agree.
			Add(FileCategory.ForensicImageSegmentFile, WellKnownFileType.RawForensicImageSegment);
			// This id is set only after PdfVerifier confirms a Pdf hit.
			Add(FileCategory.PdfPortfolio, WellKnownFileType.PdfPortfolio);
			Add(FileCategory.Rtf, WellKnownFileType.MsRtf, WellKnownFileType.MsRtfMac, WellKnownFileType.MsRtfMacBinary, WellKnownFileType.MsOutlookRtfMessage);
			Add(FileCategory.Exif,
				WellKnownFileType.HsiJpegPicture, WellKnownFileType.JpegFileInterchangeFormatImageMacBinary,
				WellKnownFileType.JpegFileInterchangeFormatMacResourceFork, WellKnownFileType.JpegFileInterchangeFormatPicture,
				WellKnownFileType.TagImageFileFormatIntel, WellKnownFileType.TagImageFileFormatMacBinary, WellKnownFileType.TagImageFileFormatMotorola);
			Add(FileCategory.Ics, WellKnownFileType.CalendarFile);
			Add(FileCategory.Img,
				WellKnownFileType.BigTagImageFileFormat, WellKnownFileType.StillPictureInterchangeFileFormat, WellKnownFileType.BmpGraphicImage,
				WellKnownFileType.GraphicsInterchangeFormat, WellKnownFileType.GraphicsInterchangeFormatMacBinary, WellKnownFileType.IbmOs2Bitmap,
				WellKnownFileType.Jpeg2000BitmapImage, WellKnownFileType.Jpeg2000BitmapImageMacBinary, WellKnownFileType.Jpeg2000CodeStreamBitmap,
				WellKnownFileType.MsWindowsBitmap, WellKnownFileType.MsWindowsBitmapMacBinary, WellKnownFileType.PaintbrushMultiPageFaxBitmap,
				WellKnownFileType.PcPaintbrushBitmap, WellKnownFileType.PortableNetworkGraphicsBitmap, WellKnownFileType.TargaBitmapImage);
			// A hit for this id is rechecked by UfdrVerifier, and falls back to Pk if the check
			// fails.
			Add(FileCategory.Ufdr, WellKnownFileType.UniversalForensicExtractionDeviceReport);
			return map;
		}
	}
}
