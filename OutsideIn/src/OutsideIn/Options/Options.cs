/*
 * Builds a fixed catalog of conversion settings. Each setting is a nested subclass of Options with
 * one public static instance that holds its default value, and the static constructor puts every
 * instance into a single list that EnumerateOptions returns read-only. Each subclass passes its
 * name, description, default, scope, expected value type and a mask of export products up to
 * OptionImpl. To apply a value, SetOption is called with an IOILink, an IOIHandle and the value.
 * Most subclasses unbox the value to their declared type and forward it through DASetOption under
 * a fixed integer identifier, while subclasses built with a SpecialOptionsValue flag have an empty
 * SetOption and send nothing from it.
 */
using OILink.API;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace OutsideIn.Options
{
	/// <summary>
	/// Common base for every option descriptor in this file. Its constructors are internal, so code
	/// in other assemblies can read and enumerate these options but cannot create new Options
	/// instances or subclass instances.
	/// </summary>
	public class Options : OptionImpl
	{
		/// <summary>
		/// Registry behind EnumerateOptions. Only the static constructor below adds to it. It keeps
		/// the instance objects as they were at type initialization, and because it is a List it
		/// allows duplicates, so an option added twice would be enumerated twice.
		/// </summary>
		private static readonly System.Collections.Generic.List<Options> m_idMap = new System.Collections.Generic.List<Options>();

		/// <summary>
		/// C# runs every static field initializer of the class, in declaration order, before this
		/// body runs, so each field added here already holds its constructed option. The order of
		/// the Add calls is the order in which EnumerateOptions yields them. A new option field
		/// that is not added here can still be used through its field, but it never appears in the
		/// enumeration.
		/// </summary>
		static Options()
		{
			m_idMap.Add(MaxLogLevel);
			m_idMap.Add(DefaultInputCharacterSet);
			m_idMap.Add(UnmappableCharacter);
			m_idMap.Add(UnicodeByteOrder);
			m_idMap.Add(OutputCharacterSet);
			m_idMap.Add(OutputChangeTracking);
			m_idMap.Add(EnableSearchableImages);
			m_idMap.Add(CollapseWhiteSpace);
			m_idMap.Add(ExtractEmbeddedFiles);
			m_idMap.Add(HTMLFlavor);
			m_idMap.Add(HTMLOutputFormatting);
			m_idMap.Add(ShowHiddenText);
			m_idMap.Add(SimpleStyleNames);
			m_idMap.Add(ShowHiddenSpreadSheetData);
			m_idMap.Add(ProductString);
			m_idMap.Add(VersionString);
			m_idMap.Add(DatePlaceholder);
			m_idMap.Add(TimePlaceholder);
			m_idMap.Add(DateFormat);
			m_idMap.Add(FallbackFormat);
			m_idMap.Add(ExtractXMPMetadata);
			m_idMap.Add(ParseXMPMetadata);
			m_idMap.Add(PerformExtendedFI);
			m_idMap.Add(PerformCSVIdentfication);
			m_idMap.Add(LotusNotesDirectory);
			m_idMap.Add(PDFReorderBiDi);
			m_idMap.Add(PDFWordSpacingFactor);
			m_idMap.Add(PDFInputMaxEmbeddedObjects);
			m_idMap.Add(PDFInputMaxVectorPaths);
			m_idMap.Add(TimeZoneOffset);
			m_idMap.Add(TimeZoneId);
			m_idMap.Add(ISODateTimes);
			m_idMap.Add(StrictFile);
			m_idMap.Add(IgnorePassword);
			m_idMap.Add(BiDiReorderMethod);
			m_idMap.Add(IECondCommentMode);
			m_idMap.Add(ShowArchiveFullPath);
			m_idMap.Add(GenerateExcelRevisions);
			m_idMap.Add(ProcessOLEEmbeddingMode);
			m_idMap.Add(DropPDFHyphens);
			m_idMap.Add(TreatHtmlDisplayNoneAsVisible);
			m_idMap.Add(ApplyZLIBCompression);
			m_idMap.Add(InterlacedGIFs);
			m_idMap.Add(CropToContent);
			m_idMap.Add(GraphicHeight);
			m_idMap.Add(GraphicHeightLimit);
			m_idMap.Add(GraphicOutputDPI);
			m_idMap.Add(GraphicXDPI);
			m_idMap.Add(GraphicYDPI);
			m_idMap.Add(GraphicSizeLimit);
			m_idMap.Add(TransparencyColor);
			m_idMap.Add(GraphicWidth);
			m_idMap.Add(GraphicWidthLimit);
			m_idMap.Add(GraphicRenderAsPage);
			m_idMap.Add(GraphicSizeMethod);
			m_idMap.Add(TIFFColorSpace);
			m_idMap.Add(TIFFCompression);
			m_idMap.Add(TIFFMultiPage);
			m_idMap.Add(TIFFByteOrder);
			m_idMap.Add(TIFFFillOrder);
			m_idMap.Add(JPEGQuality);
			m_idMap.Add(QuickThumbnail);
			m_idMap.Add(ImagePassthrough);
			m_idMap.Add(AcceptAlternateGraphics);
			m_idMap.Add(OutputGraphicType);
			m_idMap.Add(DetectGrayScaleAsColor);
			m_idMap.Add(PageFitMode);
			m_idMap.Add(RenderGridlines);
			m_idMap.Add(RenderHeadings);
			m_idMap.Add(GridMaxPageHeight);
			m_idMap.Add(GridMaxPageWidth);
			m_idMap.Add(PageDirection);
			m_idMap.Add(PageScalePercent);
			m_idMap.Add(FitHeightToPages);
			m_idMap.Add(FitWidthToPages);
			m_idMap.Add(ShowHiddenCells);
			m_idMap.Add(ShowColumnHeadings);
			m_idMap.Add(BorderMode);
			m_idMap.Add(SuppressEmptyCells);
			m_idMap.Add(IncludeRSMFSummary);
			m_idMap.Add(IncludeParticipantDetails);
			m_idMap.Add(DefaultPageSize);
			m_idMap.Add(DefaultPageMargins);
			m_idMap.Add(UseDocumentPageSettings);
			m_idMap.Add(PageRange);
			m_idMap.Add(LinearizePDFOutput);
			m_idMap.Add(EmailHeaders);
			m_idMap.Add(AppendEmailAttachments);
			m_idMap.Add(ExportPresentationInformation);
			m_idMap.Add(DocumentIntelligenceFlags);
			m_idMap.Add(StrokeOutText);
			m_idMap.Add(RenderEmbeddedFonts);
			m_idMap.Add(DefaultRenderFont);
			m_idMap.Add(FontAliasList);
			m_idMap.Add(EmbedFonts);
			m_idMap.Add(FontDirectories);
			m_idMap.Add(FontFilter);
			m_idMap.Add(CJKUnifiedPreference);
			m_idMap.Add(Watermark);
			m_idMap.Add(TempDirectory);
			m_idMap.Add(DocumentMemoryMode);
			m_idMap.Add(ExportPerformanceMode);
			m_idMap.Add(EnableAllSubObjects);
			m_idMap.Add(XXFormatOptions);
			m_idMap.Add(XMLDefinitionReference);
			m_idMap.Add(NullReplacementCharacter);
			m_idMap.Add(PageMLFlags);
			m_idMap.Add(PrinterName);
			m_idMap.Add(IncludeCharacterAttributes);
			m_idMap.Add(SearchMLFlags);
			m_idMap.Add(IncludeSearchMLOffset);
			m_idMap.Add(SearchMLParaAttributes);
			m_idMap.Add(UnmappedText);
			m_idMap.Add(SuppressFontAttributes);
			m_idMap.Add(GenerateBulletsAndNumbering);
			m_idMap.Add(GridWrap);
			m_idMap.Add(GenerateJavascriptTabs);
			m_idMap.Add(PreventGraphicOverlap);
			m_idMap.Add(PageBreakLimit);
			m_idMap.Add(WebViewStructure);
			m_idMap.Add(URLPathResources);
			m_idMap.Add(URLPathOutput);
			m_idMap.Add(ExternalStylesheets);
			m_idMap.Add(PostLibraryScripts);
			m_idMap.Add(PreLibraryScripts);
			m_idMap.Add(OutputRawtext);
			m_idMap.Add(FontBaseURL);
			m_idMap.Add(WebFontPermissions);
			m_idMap.Add(FontReferenceMethod);
			m_idMap.Add(EmailAttachmentHandling);
			m_idMap.Add(WebViewStylesheetName);
			m_idMap.Add(WebViewLibraryName);
			m_idMap.Add(RawTextBufferSize);
			m_idMap.Add(VectorObjectLimit);
			m_idMap.Add(RedactionColor);
			m_idMap.Add(RedactionLabelsVisible);
			m_idMap.Add(RedactionLabelFont);
			m_idMap.Add(RedactionsEnabled);
			m_idMap.Add(MarginTextFont);
			m_idMap.Add(MarginText);
		}


		/// <summary>
		/// Severity levels that OptMaxLogLevel sends as plain integers, rising from Verbose at 0 to
		/// Fatal at 5. For example, choosing Warning sends 3 and choosing Error sends 4.
		/// </summary>
		public enum OILogLevel
		{
			Verbose = 0,
			Debug = 1,
			Information = 2,
			Warning = 3,
			Error = 4,
			Fatal = 5,
		}
		/// <summary>
		/// Defaults to Information, which is sent as 2. Like every option field below, this field
		/// is public static but not readonly. Its default is boxed as object, so the runtime type
		/// of the boxed value must match what SetOption later unboxes.
		/// </summary>
		public static OptMaxLogLevel MaxLogLevel = new OptMaxLogLevel(OILogLevel.Information);

		/// <summary>
		/// Character-set codes that OptDefaultInputCharacterSet sends unchanged as int.
		/// SystemDefault is the only member equal to zero, so a zero-initialized variable of this
		/// enum means SystemDefault.
		/// </summary>
		public enum DefaultInputCharacterSetValue
		{
			SystemDefault = 0,
			Unicode = 0x14B00000,
			BigEndianUnicode = 0x14B00001,
			LittleEndianUnicode = 0x14B00002,
			Utf8 = 0xB000B,
			Utf7 = 0xB000C,
			Ascii = 0x10000100,
			UnixJapanese = 0x0F0C0000,
			UnixJapaneseEuc = 0x0F0D0000,
			UnixChineseTrad1 = 0x0F030000,
			UnixChineseEucTrad1 = 0x0F070000,
			UnixChineseTrad2 = 0x0F040000,
			UnixChineseEucTrad2 = 0x0F080000,
			UnixKorean = 0x0F060000,
			UnixChineseSimple = 0x0F050000,
			Ebcdic37 = 0x40250000,
			Ebcdic273 = 0x41110000,
			Ebcdic274 = 0x41120000,
			Ebcdic277 = 0x41150000,
			Ebcdic278 = 0x41160000,
			Ebcdic280 = 0x41180000,
			Ebcdic282 = 0x411A0000,
			Ebcdic284 = 0x411C0000,
			Ebcdic285 = 0x411D0000,
			Ebcdic297 = 0x41290000,
			Ebcdic500 = 0x41F40000,
			Ebcdic1026 = 0x44020000,
			Dos437 = 0x11B50000,
			Dos737 = 0x12E10000,
			Dos850 = 0x13520000,
			Dos852 = 0x13540000,
			Dos855 = 0x13570000,
			Dos857 = 0x13590000,
			Dos860 = 0x135C0000,
			Dos861 = 0x135D0000,
			Dos863 = 0x135F0000,
			Dos865 = 0x13610000,
			Dos866 = 0x13620000,
			Dos869 = 0x13650000,
			Windows874 = 0x136A0000,
			Windows932 = 0x13A40000,
			Windows936 = 0x13A80000,
			Windows949 = 0x13B50000,
			Windows950 = 0x13B60000,
			Windows1250 = 0x14E20000,
			Windows1251 = 0x14E30000,
			Windows1252 = 0x14E40000,
			Windows1253 = 0x14E50000,
			Windows1254 = 0x14E60000,
			Windows1255 = 0x14E70000,
			Windows1256 = 0x14E80000,
			Windows1257 = 0x14E90000,
			Iso8859_1 = 0x80101,
			Iso8859_2 = 0x80102,
			Iso8859_3 = 0x80103,
			Iso8859_4 = 0x80104,
			Iso8859_5 = 0x80105,
			Iso8859_6 = 0x80106,
			Iso8859_7 = 0x80107,
			Iso8859_8 = 0x80108,
			Iso8859_9 = 0x80109,
			/// <summary>
			/// The Mac entries are written as negative decimals because their bit patterns have the
			/// top bit set. That does not fit a positive value of int, which is this enum's
			/// underlying type.
			/// </summary>
			MacRoman = -2147483392,
			MacCroatian = -2147417856,
			MacRomanian = -2147352320,
			MacTurkish = -2147286784,
			MacIcelandic = -2147221248,
			MacCyrillic = -2147155712,
			MacGreek = -2147090176,
			MacCE = -2147024640,
			MacHebrew = -2146893568,
			MacArabic = -2146828032,
			MacJapanese = -2146762752,
			HPRoman8 = 0x201A0000,
			BiDiOldCode = 0xC0101,
			BiDiPC8 = 0xC0102,
			BiDiE0 = 0xC0103,
			RussianKOI8 = 0xA0101,
			JapaneseX0201 = 0xA0102,
		}
		/// <summary>
		/// Defaults to SystemDefault, which is sent as 0.
		/// </summary>
		public static OptDefaultInputCharacterSet DefaultInputCharacterSet = new OptDefaultInputCharacterSet(DefaultInputCharacterSetValue.SystemDefault);

		/// <summary>
		/// The literal is cast to ushort so that the boxed default is a ushort.
		/// OptUnmappableCharacter.SetOption unboxes with (ushort), and a boxed int in that place
		/// would throw InvalidCastException.
		/// </summary>
		public static OptUnmappableCharacter UnmappableCharacter = new OptUnmappableCharacter((ushort)0x2A);

		/// <summary>
		/// The member values do not follow declaration order: FromTemplate is 0, BigEndian is 1 and
		/// LittleEndian is 2.
		/// </summary>
		public enum UnicodeByteOrderValue
		{
			BigEndian = 1,
			LittleEndian = 2,
			FromTemplate = 0,
		}
		public static OptUnicodeByteOrder UnicodeByteOrder = new OptUnicodeByteOrder(UnicodeByteOrderValue.FromTemplate);

		/// <summary>
		/// Each name this enum shares with DefaultInputCharacterSetValue has the same number in
		/// both; for example, Windows1252 is 0x14E40000 in each. Several input-only sets are
		/// missing here, including the EBCDIC and Mac entries and Dos861.
		/// </summary>
		public enum OutputCharacterSetValue
		{
			Dos437 = 0x11B50000,
			Dos737 = 0x12E10000,
			Dos850 = 0x13520000,
			Dos852 = 0x13540000,
			Dos855 = 0x13570000,
			Dos857 = 0x13590000,
			Dos860 = 0x135C0000,
			Dos863 = 0x135F0000,
			Dos865 = 0x13610000,
			Dos866 = 0x13620000,
			Dos869 = 0x13650000,
			Windows874 = 0x136A0000,
			Windows932 = 0x13A40000,
			Windows936 = 0x13A80000,
			Windows949 = 0x13B50000,
			Windows950 = 0x13B60000,
			Windows1250 = 0x14E20000,
			Windows1251 = 0x14E30000,
			Windows1252 = 0x14E40000,
			Windows1253 = 0x14E50000,
			Windows1254 = 0x14E60000,
			Windows1255 = 0x14E70000,
			Windows1256 = 0x14E80000,
			Windows1257 = 0x14E90000,
			Unicode = 0x14B00000,
			Utf8 = 0xB000B,
			Iso8859_1 = 0x80101,
			Iso8859_2 = 0x80102,
			Iso8859_3 = 0x80103,
			Iso8859_4 = 0x80104,
			Iso8859_5 = 0x80105,
			Iso8859_6 = 0x80106,
			Iso8859_7 = 0x80107,
			Iso8859_8 = 0x80108,
			Iso8859_9 = 0x80109,
		}
		/// <summary>
		/// Defaults to Windows1252, which is sent as the int 0x14E40000.
		/// </summary>
		public static OptOutputCharacterSet OutputCharacterSet = new OptOutputCharacterSet(OutputCharacterSetValue.Windows1252);

		/// <summary>
		/// Boolean options box a bool as their default, and their SetOption unboxes with (bool). A
		/// value stored as an int 0 or 1, or as a string such as "true", would throw
		/// InvalidCastException there.
		/// </summary>
		public static OptOutputChangeTracking OutputChangeTracking = new OptOutputChangeTracking(false);

		public static OptEnableSearchableImages EnableSearchableImages = new OptEnableSearchableImages(false);

		public static OptCollapseWhiteSpace CollapseWhiteSpace = new OptCollapseWhiteSpace(false);

		/// <summary>
		/// No member has the value 0, so default(ExtractEmbeddedFilesValue) is an unnamed value.
		/// The field is therefore set explicitly to Off, which is 1.
		/// </summary>
		public enum ExtractEmbeddedFilesValue
		{
			Off = 1,
			Convert = 2,
			Binary = 3,
		}
		public static OptExtractEmbeddedFiles ExtractEmbeddedFiles = new OptExtractEmbeddedFiles(ExtractEmbeddedFilesValue.Off);

		/// <summary>
		/// The values are sparse (20 to 23, 28 to 29, 33 to 34) and are sent as they are. Casting
		/// an unlisted int such as 24 to this enum compiles, and SetOption would forward 24
		/// unchanged.
		/// </summary>
		public enum HTMLFlavorValue
		{
			GenericHTML = 20,
			HTML20 = 21,
			HTML30 = 22,
			HTML40 = 23,
			NS30 = 28,
			NS40 = 29,
			MS30 = 33,
			MS40 = 34,
		}
		/// <summary>
		/// Defaults to HTML40, which is sent as 23.
		/// </summary>
		public static OptHTMLFlavor HTMLFlavor = new OptHTMLFlavor(HTMLFlavorValue.HTML40);

		public static OptHTMLOutputFormatting HTMLOutputFormatting = new OptHTMLOutputFormatting(false);

		public static OptShowHiddenText ShowHiddenText = new OptShowHiddenText(false);

		public static OptSimpleStyleNames SimpleStyleNames = new OptSimpleStyleNames(false);

		public static OptShowHiddenSpreadSheetData ShowHiddenSpreadSheetData = new OptShowHiddenSpreadSheetData(false);

		/// <summary>
		/// String options default to null. Their SetOption applies (string) to the value, which
		/// yields null for a null value instead of throwing, and passes that null on to
		/// DASetOption.
		/// </summary>
		public static OptProductString ProductString = new OptProductString(null);

		public static OptVersionString VersionString = new OptVersionString(null);

		public static OptDatePlaceholder DatePlaceholder = new OptDatePlaceholder(null);

		public static OptTimePlaceholder TimePlaceholder = new OptTimePlaceholder(null);

		/// <summary>
		/// The default ShortDateFormat uses month-day-year order, one-digit day and month, a
		/// two-digit year and '/' as the separator. OptDateFormat has an empty SetOption, so
		/// SetOption itself never sends this value.
		/// </summary>
		public static OptDateFormat DateFormat = new OptDateFormat(new ShortDateFormat(ShortDateFormat.DateOrder.MDY, ShortDateFormat.DayDigits.Digits1, ShortDateFormat.MonthDigits.Digits1, ShortDateFormat.YearDigits.Digits2, '/'));

		/// <summary>
		/// Text is 0x492 and None is 0x7CE. None has the same number as
		/// OutputGraphicTypeValue.None.
		/// </summary>
		public enum FallbackFormatValue
		{
			Text = 0x492,
			None = 0x7CE,
		}
		public static OptFallbackFormat FallbackFormat = new OptFallbackFormat(FallbackFormatValue.Text);

		public static OptExtractXMPMetadata ExtractXMPMetadata = new OptExtractXMPMetadata(false);

		public static OptParseXMPMetadata ParseXMPMetadata = new OptParseXMPMetadata(false);

		/// <summary>
		/// PerformExtendedFI and PerformCSVIdentfication both default to true. Both are built with
		/// SpecialOptionsValue.FIFlagsOption and have an empty SetOption.
		/// </summary>
		public static OptPerformExtendedFI PerformExtendedFI = new OptPerformExtendedFI(true);

		public static OptPerformCSVIdentfication PerformCSVIdentfication = new OptPerformCSVIdentfication(true);

		public static OptLotusNotesDirectory LotusNotesDirectory = new OptLotusNotesDirectory(null);

		/// <summary>
		/// StandardBiDi is 0 and ReorderedBiDi is 1; OptPDFReorderBiDi sends the chosen one as int.
		/// </summary>
		public enum PDFReorderBiDiValue
		{
			StandardBiDi = 0,
			ReorderedBiDi = 1,
		}
		public static OptPDFReorderBiDi PDFReorderBiDi = new OptPDFReorderBiDi(PDFReorderBiDiValue.StandardBiDi);

		/// <summary>
		/// The F suffix makes the boxed default a float. SetOption unboxes with (float), so a
		/// double literal such as 0.85 would box a double and throw InvalidCastException.
		/// </summary>
		public static OptPDFWordSpacingFactor PDFWordSpacingFactor = new OptPDFWordSpacingFactor(0.85F);

		/// <summary>
		/// The u suffix boxes a uint, which matches the (uint) unbox in SetOption. A plain 0 would
		/// box an int and fail at that unbox.
		/// </summary>
		public static OptPDFInputMaxEmbeddedObjects PDFInputMaxEmbeddedObjects = new OptPDFInputMaxEmbeddedObjects(0u);

		public static OptPDFInputMaxVectorPaths PDFInputMaxVectorPaths = new OptPDFInputMaxVectorPaths(0u);

		/// <summary>
		/// A plain 0 is correct here because this option declares int and its SetOption unboxes
		/// with (int).
		/// </summary>
		public static OptTimeZoneOffset TimeZoneOffset = new OptTimeZoneOffset(0);

		public static OptTimeZoneId TimeZoneId = new OptTimeZoneId(null);

		public static OptISODateTimes ISODateTimes = new OptISODateTimes(false);

		public static OptStrictFile StrictFile = new OptStrictFile(false);

		public static OptIgnorePassword IgnorePassword = new OptIgnorePassword(false);

		/// <summary>
		/// No member has the value 1: UnicodeOff is 0, UnicodeLToR is 2 and UnicodeRToL is 3.
		/// </summary>
		public enum BiDiReorderMethodValue
		{
			UnicodeOff = 0,
			UnicodeLToR = 2,
			UnicodeRToL = 3,
		}
		public static OptBiDiReorderMethod BiDiReorderMethod = new OptBiDiReorderMethod(BiDiReorderMethodValue.UnicodeOff);

		/// <summary>
		/// Bit flags that combine with |; for example, IE6 | IE8 gives 2 + 8 = 10. All is 0xFFFF,
		/// so it sets all sixteen low bits and not only the five named ones.
		/// </summary>
		[FlagsAttribute]
		public enum IECondCommentFlagValues
		{
			None = 0,
			IE5 = 1,
			IE6 = 2,
			IE7 = 4,
			IE8 = 8,
			IE9 = 16,
			All = 0xFFFF,
		}
		/// <summary>
		/// Defaults to None, which is sent as 0.
		/// </summary>
		public static OptIECondCommentMode IECondCommentMode = new OptIECondCommentMode(IECondCommentFlagValues.None);

		public static OptShowArchiveFullPath ShowArchiveFullPath = new OptShowArchiveFullPath(false);

		public static OptGenerateExcelRevisions GenerateExcelRevisions = new OptGenerateExcelRevisions(false);

		/// <summary>
		/// Standard is 0, All is 1 and None is 2. OptProcessOLEEmbeddingMode narrows the chosen
		/// value to short before sending it.
		/// </summary>
		public enum ProcessOLEEmbeddingModeValue
		{
			Standard = 0,
			All = 1,
			None = 2,
		}
		public static OptProcessOLEEmbeddingMode ProcessOLEEmbeddingMode = new OptProcessOLEEmbeddingMode(ProcessOLEEmbeddingModeValue.Standard);

		public static OptDropPDFHyphens DropPDFHyphens = new OptDropPDFHyphens(false);

		public static OptTreatHtmlDisplayNoneAsVisible TreatHtmlDisplayNoneAsVisible = new OptTreatHtmlDisplayNoneAsVisible(false);

		public static OptApplyZLIBCompression ApplyZLIBCompression = new OptApplyZLIBCompression(true);

		public static OptInterlacedGIFs InterlacedGIFs = new OptInterlacedGIFs(true);

		public static OptCropToContent CropToContent = new OptCropToContent(false);

		/// <summary>
		/// The width, height, limit and DPI options from here to GraphicWidthLimit all default to
		/// 0u, except GraphicOutputDPI, which defaults to 96u. Each is unboxed as uint and sent as
		/// int.
		/// </summary>
		public static OptGraphicHeight GraphicHeight = new OptGraphicHeight(0u);

		public static OptGraphicHeightLimit GraphicHeightLimit = new OptGraphicHeightLimit(0u);

		public static OptGraphicOutputDPI GraphicOutputDPI = new OptGraphicOutputDPI(96u);

		public static OptGraphicXDPI GraphicXDPI = new OptGraphicXDPI(0u);

		public static OptGraphicYDPI GraphicYDPI = new OptGraphicYDPI(0u);

		public static OptGraphicSizeLimit GraphicSizeLimit = new OptGraphicSizeLimit(0u);

		/// <summary>
		/// The default colour comes from ColorInfo's parameterless constructor. SetOption sends
		/// what OITOptionValue returns for it.
		/// </summary>
		public static OptTransparencyColor TransparencyColor = new OptTransparencyColor(new ColorInfo());

		public static OptGraphicWidth GraphicWidth = new OptGraphicWidth(0u);

		public static OptGraphicWidthLimit GraphicWidthLimit = new OptGraphicWidthLimit(0u);

		public static OptGraphicRenderAsPage GraphicRenderAsPage = new OptGraphicRenderAsPage(false);

		/// <summary>
		/// QuickSizing is 0, SmoothSizing is 1 and SmoothGrayscaleSizing is 2; the default is
		/// SmoothSizing.
		/// </summary>
		public enum GraphicSizeMethodValue
		{
			QuickSizing = 0,
			SmoothSizing = 1,
			SmoothGrayscaleSizing = 2,
		}
		public static OptGraphicSizeMethod GraphicSizeMethod = new OptGraphicSizeMethod(GraphicSizeMethodValue.SmoothSizing);

		/// <summary>
		/// RGB24Bit, which is 3, is the default colour space. The values run from 1 to 4 and there
		/// is no 0 member.
		/// </summary>
		public enum TIFFColorSpaceValue
		{
			BlackWhite = 1,
			Palette8Bit = 2,
			RGB24Bit = 3,
			GrayScale8Bit = 4,
		}
		public static OptTIFFColorSpace TIFFColorSpace = new OptTIFFColorSpace(TIFFColorSpaceValue.RGB24Bit);

		/// <summary>
		/// The numbers start at 1 with None; the default, PackBits, is 2.
		/// </summary>
		public enum TIFFCompressionValue
		{
			None = 1,
			PackBits = 2,
			LZW = 3,
			CCITT1D = 4,
			CCITTGroup3 = 5,
			CCITTGroup4 = 6,
		}
		public static OptTIFFCompression TIFFCompression = new OptTIFFCompression(TIFFCompressionValue.PackBits);

		public static OptTIFFMultiPage TIFFMultiPage = new OptTIFFMultiPage(false);

		/// <summary>
		/// LittleEndian (0) is the default; BigEndian is 1.
		/// </summary>
		public enum TIFFByteOrderValue
		{
			LittleEndian = 0,
			BigEndian = 1,
		}
		public static OptTIFFByteOrder TIFFByteOrder = new OptTIFFByteOrder(TIFFByteOrderValue.LittleEndian);

		/// <summary>
		/// FileStore (1) is the default; Transmission is 2.
		/// </summary>
		public enum TIFFFillOrderValue
		{
			FileStore = 1,
			Transmission = 2,
		}
		public static OptTIFFFillOrder TIFFFillOrder = new OptTIFFFillOrder(TIFFFillOrderValue.FileStore);

		/// <summary>
		/// Defaults to 100u. Nothing in this file checks the range, so a value such as 150u would
		/// be unboxed and sent as 150.
		/// </summary>
		public static OptJPEGQuality JPEGQuality = new OptJPEGQuality(100u);

		public static OptQuickThumbnail QuickThumbnail = new OptQuickThumbnail(true);

		public static OptImagePassthrough ImagePassthrough = new OptImagePassthrough(false);

		public static OptAcceptAlternateGraphics AcceptAlternateGraphics = new OptAcceptAlternateGraphics(false);

		/// <summary>
		/// Graphic type codes; the default is None (0x7CE), which has the same number as
		/// FallbackFormatValue.None.
		/// </summary>
		public enum OutputGraphicTypeValue
		{
			GIF = 0x5DF,
			JPEG = 0x5FF,
			PNG = 0x626,
			None = 0x7CE,
		}
		public static OptOutputGraphicType OutputGraphicType = new OptOutputGraphicType(OutputGraphicTypeValue.None);

		public static OptDetectGrayScaleAsColor DetectGrayScaleAsColor = new OptDetectGrayScaleAsColor(false);

		/// <summary>
		/// No member has the value 1. OptPageFitMode has an empty SetOption and carries
		/// SpecialOptionsValue.PrintFitModeOption, so SetOption does not send the chosen mode.
		/// </summary>
		public enum PageFitModeValue
		{
			NoMap = 0,
			FitToWidth = 2,
			FitToHeight = 3,
			ScaleToPercent = 4,
			FitToPages = 5,
		}
		/// <summary>
		/// Defaults to FitToPages (5). FitHeightToPages and FitWidthToPages, declared below, both
		/// default to 1u.
		/// </summary>
		public static OptPageFitMode PageFitMode = new OptPageFitMode(PageFitModeValue.FitToPages);

		public static OptRenderGridlines RenderGridlines = new OptRenderGridlines(true);

		public static OptRenderHeadings RenderHeadings = new OptRenderHeadings(true);

		public static OptGridMaxPageHeight GridMaxPageHeight = new OptGridMaxPageHeight(0u);

		public static OptGridMaxPageWidth GridMaxPageWidth = new OptGridMaxPageWidth(0u);

		/// <summary>
		/// Across is 0 and Down is 1; the default is Down.
		/// </summary>
		public enum PageDirectionValue
		{
			Across = 0,
			Down = 1,
		}
		public static OptPageDirection PageDirection = new OptPageDirection(PageDirectionValue.Down);

		/// <summary>
		/// The default is 100u; SetOption unboxes it as uint and sends it as int.
		/// </summary>
		public static OptPageScalePercent PageScalePercent = new OptPageScalePercent(100u);

		public static OptFitHeightToPages FitHeightToPages = new OptFitHeightToPages(1u);

		public static OptFitWidthToPages FitWidthToPages = new OptFitWidthToPages(1u);

		public static OptShowHiddenCells ShowHiddenCells = new OptShowHiddenCells(false);

		public static OptShowColumnHeadings ShowColumnHeadings = new OptShowColumnHeadings(true);

		/// <summary>
		/// CreateIfMissing (0) is the default, Off is 1 and UseSource is 2.
		/// </summary>
		public enum BorderModeValue
		{
			CreateIfMissing = 0,
			Off = 1,
			UseSource = 2,
		}
		public static OptBorderMode BorderMode = new OptBorderMode(BorderModeValue.CreateIfMissing);

		public static OptSuppressEmptyCells SuppressEmptyCells = new OptSuppressEmptyCells(false);

		public static OptIncludeRSMFSummary IncludeRSMFSummary = new OptIncludeRSMFSummary(true);

		public static OptIncludeParticipantDetails IncludeParticipantDetails = new OptIncludeParticipantDetails(false);

		/// <summary>
		/// The default is a PageInfo in inches built from 11F and 8.5F, in the argument order that
		/// PageInfo's constructor takes.
		/// </summary>
		public static OptDefaultPageSize DefaultPageSize = new OptDefaultPageSize(new PageInfo(PageInfo.PageSizeUnitsValue.Inches, 11F, 8.5F));

		/// <summary>
		/// All four margins are the long value 1440, in the argument order that Margins'
		/// constructor takes.
		/// </summary>
		public static OptDefaultPageMargins DefaultPageMargins = new OptDefaultPageMargins(new Margins(1440L, 1440L, 1440L, 1440L));

		public static OptUseDocumentPageSettings UseDocumentPageSettings = new OptUseDocumentPageSettings(true);

		/// <summary>
		/// Here new PageRange(), and in OptPageRange typeof(PageRange), name the PageRange type and
		/// not this field. C# looks up a name after new or inside typeof only among types and
		/// namespaces. The same holds for Watermark and MarginText.
		/// </summary>
		public static OptPageRange PageRange = new OptPageRange(new PageRange());

		public static OptLinearizePDFOutput LinearizePDFOutput = new OptLinearizePDFOutput(false);

		/// <summary>
		/// The default headers start from MailHeaders.BaselineValue.Standard.
		/// </summary>
		public static OptEmailHeaders EmailHeaders = new OptEmailHeaders(new MailHeaders(MailHeaders.BaselineValue.Standard));

		public static OptAppendEmailAttachments AppendEmailAttachments = new OptAppendEmailAttachments(false);

		/// <summary>
		/// Flags: PresentationNotes (1) and PresentationComments (2) combine to 3. AllOff, which is
		/// 0, is the default.
		/// </summary>
		[FlagsAttribute]
		public enum ExportPresentationInformationValue
		{
			PresentationNotes = 1,
			PresentationComments = 2,
			AllOff = 0,
		}
		public static OptExportPresentationInformation ExportPresentationInformation = new OptExportPresentationInformation(ExportPresentationInformationValue.AllOff);

		/// <summary>
		/// Flags with one bit per member, from PresentationNotes (1) up to SSChangeAppendix (256);
		/// for example, PDFComments | WPComments is 4 + 8 = 12. All is 0xFFFFFFF, which sets the
		/// low 28 bits. The first two members have the same values as in
		/// ExportPresentationInformationValue.
		/// </summary>
		[FlagsAttribute]
		public enum DocumentIntelligenceFlagValues
		{
			None = 0,
			PresentationNotes = 1,
			PresentationComments = 2,
			PDFComments = 4,
			WPComments = 8,
			WPChangeTracking = 16,
			SSComments = 32,
			SSChangeTracking = 64,
			WPChangeAppendix = 128,
			SSChangeAppendix = 256,
			All = 0xFFFFFFF,
		}
		/// <summary>
		/// Defaults to None, which is sent as 0.
		/// </summary>
		public static OptDocumentIntelligenceFlags DocumentIntelligenceFlags = new OptDocumentIntelligenceFlags(DocumentIntelligenceFlagValues.None);

		public static OptStrokeOutText StrokeOutText = new OptStrokeOutText(true);

		public static OptRenderEmbeddedFonts RenderEmbeddedFonts = new OptRenderEmbeddedFonts(true);

		public static OptDefaultRenderFont DefaultRenderFont = new OptDefaultRenderFont(null);

		/// <summary>
		/// The default aliases come from FontAliases(true, null).
		/// </summary>
		public static OptFontAliasList FontAliasList = new OptFontAliasList(new FontAliases(true, null));

		/// <summary>
		/// ReduceSize (0) is the default, All is 1 and None is 2.
		/// </summary>
		public enum EmbedFontsValue
		{
			ReduceSize = 0,
			All = 1,
			None = 2,
		}
		public static OptEmbedFonts EmbedFonts = new OptEmbedFonts(EmbedFontsValue.ReduceSize);

		public static OptFontDirectories FontDirectories = new OptFontDirectories(null);

		public static OptFontFilter FontFilter = new OptFontFilter(null);

		public static OptCJKUnifiedPreference CJKUnifiedPreference = new OptCJKUnifiedPreference(null);

		public static OptWatermark Watermark = new OptWatermark(new Watermark());

		public static OptTempDirectory TempDirectory = new OptTempDirectory(null);

		/// <summary>
		/// Memory modes run from 1 to 5 with no 0 member; the default, Small, is 2.
		/// </summary>
		public enum DocumentMemoryModeValue
		{
			Smallest = 1,
			Small = 2,
			Medium = 3,
			Large = 4,
			Largest = 5
		}
		public static OptDocumentMemoryMode DocumentMemoryMode = new OptDocumentMemoryMode(DocumentMemoryModeValue.Small);

		/// <summary>
		/// Normal (0) is the default, TextOnly is 1 and TextAndFonts is 2.
		/// </summary>
		public enum ExportPerformanceModeValue
		{
			Normal = 0,
			TextOnly = 1,
			TextAndFonts = 2,
		}
		public static OptExportPerformanceMode ExportPerformanceMode = new OptExportPerformanceMode(ExportPerformanceModeValue.Normal);

		public static OptEnableAllSubObjects EnableAllSubObjects = new OptEnableAllSubObjects(false);

		/// <summary>
		/// Bit flags for OptXXFormatOptions. Each named member is a single bit except
		/// DefaultCharacterMapping and MappedAndUnmappedCharacters. The members are not listed in
		/// bit order; for example, ISODates is 0x100 and FlattenStyles is 0x200.
		/// </summary>
		[FlagsAttribute]
		public enum XXFormatOptionValues
		{
			Delimiters = 0x8000,
			OptimizeSections = 0x10000,
			FlattenStyles = 0x200,
			ProcessArchiveSubDocuments = 0x100000,
			ProcessAttachmentSubDocuments = 0x400000,
			ProcessEmbeddingSubDocuments = 0x200000,
			RemoveFontGroups = 0x800,
			IncludeTextOffsets = 0x1000,
			SeparateStyleTables = 0x4000,
			UseFullFilePaths = 0x2000,
			BitmapAsBitmap = 0x01,
			ChartAsBitmap = 0x02,
			PresentationAsBitmap = 0x04,
			VectorAsBitmap = 0x08,
			GenerateSystemMetadata = 0x80000,
			NoBitmapElements = 0x10,
			NoChartElements = 0x20,
			NoPresentationElements = 0x40,
			NoVectorElements = 0x80,
			/// <summary>
			/// This member is zero, so Enum.HasFlag with it returns true for every value. It stands
			/// for neither mapping bit being set.
			/// </summary>
			DefaultCharacterMapping = 0x00,
			NoCharacterMapping = 0x20000,
			MapText = 0x40000,
			/// <summary>
			/// Both mapping bits together: 0x40000 | 0x20000 = 0x60000. A value equal to this
			/// member therefore also passes HasFlag(MapText) and HasFlag(NoCharacterMapping).
			/// </summary>
			MappedAndUnmappedCharacters = 0x40000 | 0x20000,
			ISODates = 0x00000100
		}
		/// <summary>
		/// Defaults to RemoveFontGroups alone, which is 0x800.
		/// </summary>
		public static OptXXFormatOptions XXFormatOptions = new OptXXFormatOptions(XXFormatOptionValues.RemoveFontGroups);

		public static OptXMLDefinitionReference XMLDefinitionReference = new OptXMLDefinitionReference(null);

		/// <summary>
		/// The ushort cast makes the boxed default match the (ushort) unbox in
		/// OptNullReplacementCharacter.SetOption.
		/// </summary>
		public static OptNullReplacementCharacter NullReplacementCharacter = new OptNullReplacementCharacter((ushort)0x2F);

		/// <summary>
		/// IncludeText (0x01) and NoXMLDeclaration (0x08) combine to 0x09. AllOff, which is 0, is
		/// the default.
		/// </summary>
		[FlagsAttribute]
		public enum PageMLFlagValues
		{
			NoXMLDeclaration = 0x08,
			IncludeText = 0x01,
			AllOff = 0x00
		}
		public static OptPageMLFlags PageMLFlags = new OptPageMLFlags(PageMLFlagValues.AllOff);

		public static OptPrinterName PrinterName = new OptPrinterName(null);

		/// <summary>
		/// Each shift of 131072 (bit 17) moves up one bit, so Italic is bit 18, Allcaps is bit 25
		/// and OCE is bit 26. RevisionDelete is bit 16.
		/// </summary>
		[FlagsAttribute]
		public enum IncludeCharacterAttributeValues
		{
			RevisionDelete = 65536,
			Bold = 131072,
			Italic = (131072 << 1),
			Underline = (131072 << 2),
			DoubleUnderline = (131072 << 3),
			Outline = (131072 << 4),
			Hidden = (131072 << 5),
			Strikeout = (131072 << 6),
			SmallCaps = (131072 << 7),
			Allcaps = (131072 << 8),
			OCE = (131072 << 9),
			/// <summary>
			/// A shift of 11 gives bit 28, which is 268435456. A shift of 10, bit 27, has no
			/// member.
			/// </summary>
			RevisionAdd = (131072 << 11),
			AllOff = 0x00000000,
		}
		public static OptIncludeCharacterAttributes IncludeCharacterAttributes = new OptIncludeCharacterAttributes(IncludeCharacterAttributeValues.AllOff);

		/// <summary>
		/// One bit per member, from 0x1 to 0x40000; the default is GenerateText alone, 0x40. For
		/// example, ProduceURLs | ProduceObjectInfo gives 0x800 | 0x1000 = 0x1800.
		/// </summary>
		[FlagsAttribute]
		public enum SearchMLFlagValues
		{
			ShowParagraphStyleNames = 0x00000001,
			IncludeCharStyleNameReferences = 0x00000002,
			ProcessEmbeddings = 0x00000004,
			NoXMLDeclaration = 0x00000008,
			TextCookies = 0x00000010,
			SuppressProperties = 0x00000020,
			GenerateText = 0x00000040,
			SuppressAttachments = 0x00000080,
			SuppressArchiveSubDocs = 0x00000100,
			MetadataOnly = 0x00000200,
			Annotations = 0x00000400,
			ProduceURLs = 0x00000800,
			ProduceObjectInfo = 0x00001000,
			EnableErrorInfo = 0x00002000,
			ProduceCellInfo = 0x00004000,
			OutputSSFormulaInfo = 0x00008000,
			GenerateSystemMetadata = 0x00010000,
			SkipStyles = 0x00020000,
			ProduceHiddenCells = 0x00040000,
			AllOff = 0x00000000,
		}
		public static OptSearchMLFlags SearchMLFlags = new OptSearchMLFlags(SearchMLFlagValues.GenerateText);

		public static OptIncludeSearchMLOffset IncludeSearchMLOffset = new OptIncludeSearchMLOffset(false);

		/// <summary>
		/// These flags use bits 16 through 20; AllOff, which is 0, is the default.
		/// </summary>
		[FlagsAttribute]
		public enum SearchMLParaAttributeValues
		{
			ParagraphSpacing = 0x00010000,
			CharacterHeight = 0x00020000,
			LeftIndent = 0x00040000,
			RightIndent = 0x00080000,
			FirstIndent = 0x00100000,
			AllOff = 0x00000000,
		}
		public static OptSearchMLParaAttributes SearchMLParaAttributes = new OptSearchMLParaAttributes(SearchMLParaAttributeValues.AllOff);

		/// <summary>
		/// This is not a flags enum. Both is its own value, 2; OnlyUnmapped | NoUnmappedText would
		/// be 1.
		/// </summary>
		public enum UnmappedTextValue
		{
			OnlyUnmapped = 1,
			NoUnmappedText = 0,
			Both = 2,
		}
		public static OptUnmappedText UnmappedText = new OptUnmappedText(UnmappedTextValue.NoUnmappedText);

		/// <summary>
		/// Flags: SuppressSize | SuppressFace is 1 + 4 = 5. AllOff, which is 0, is the default.
		/// </summary>
		[FlagsAttribute]
		public enum SuppressFontAttributeValues
		{
			SuppressSize = 0x01,
			SuppressColor = 0x02,
			SuppressFace = 0x04,
			AllOff = 0x00,
		}
		public static OptSuppressFontAttributes SuppressFontAttributes = new OptSuppressFontAttributes(SuppressFontAttributeValues.AllOff);

		public static OptGenerateBulletsAndNumbering GenerateBulletsAndNumbering = new OptGenerateBulletsAndNumbering(false);

		/// <summary>
		/// The default is GridWrapInfo(true, 5000, 100, AdvanceModeValue.Down). OptGridWrap has an
		/// empty SetOption and carries SpecialOptionsValue.GridWrapOption.
		/// </summary>
		public static OptGridWrap GridWrap = new OptGridWrap(new GridWrapInfo(true, 5000, 100, GridWrapInfo.AdvanceModeValue.Down));

		public static OptGenerateJavascriptTabs GenerateJavascriptTabs = new OptGenerateJavascriptTabs(false);

		public static OptPreventGraphicOverlap PreventGraphicOverlap = new OptPreventGraphicOverlap(false);

		public static OptPageBreakLimit PageBreakLimit = new OptPageBreakLimit(0u);

		/// <summary>
		/// Flat (0) is the default; AjaxChunked is 1, AjaxStreamed is 2 and PageStreaming is 3.
		/// </summary>
		public enum WebViewStructureValue
		{
			Flat = 0,
			AjaxChunked = 1,
			AjaxStreamed = 2,
			PageStreaming = 3,
		}
		public static OptWebViewStructure WebViewStructure = new OptWebViewStructure(WebViewStructureValue.Flat);

		public static OptURLPathResources URLPathResources = new OptURLPathResources(null);

		public static OptURLPathOutput URLPathOutput = new OptURLPathOutput(null);

		/// <summary>
		/// This option and the two script-list options below default to null. Their SetOption
		/// returns without sending anything while the value is null.
		/// </summary>
		public static OptExternalStylesheets ExternalStylesheets = new OptExternalStylesheets(null);

		public static OptPostLibraryScripts PostLibraryScripts = new OptPostLibraryScripts(null);

		public static OptPreLibraryScripts PreLibraryScripts = new OptPreLibraryScripts(null);

		public static OptOutputRawtext OutputRawtext = new OptOutputRawtext(true);

		public static OptFontBaseURL FontBaseURL = new OptFontBaseURL(null);

		/// <summary>
		/// Flags in bits 16 through 19; the default is DefaultPermissions, 0x10000. For example,
		/// RequireInstallable | RequireEditable would be 0x20000 | 0x80000 = 0xA0000.
		/// </summary>
		[FlagsAttribute]
		public enum WebFontPermissionValues
		{
			DefaultPermissions = 0x010000,
			RequireInstallable = 0x020000,
			RequirePreviewPrint = 0x040000,
			RequireEditable = 0x080000,
			AllOff = 0x00,
		}
		public static OptWebFontPermissions WebFontPermissions = new OptWebFontPermissions(WebFontPermissionValues.DefaultPermissions);

		/// <summary>
		/// The values 1, 2 and 4 look like bits, but the enum has no [Flags] attribute. A combined
		/// value such as 5 still casts to the enum and would be sent as 5.
		/// </summary>
		public enum FontReferenceMethodValue
		{
			ReferenceByName = 1,
			ReferenceExported = 2,
			ReferenceByBaseURL = 4,
		}
		public static OptFontReferenceMethod FontReferenceMethod = new OptFontReferenceMethod(FontReferenceMethodValue.ReferenceByName);

		/// <summary>
		/// None (0) is the default, followed by 1, 2 and 4. This enum is also not marked [Flags].
		/// </summary>
		public enum EmailAttachmentHandlingValue
		{
			None = 0,
			Export = 1,
			ExportRecursive = 2,
			Extract = 4,
		}
		public static OptEmailAttachmentHandling EmailAttachmentHandling = new OptEmailAttachmentHandling(EmailAttachmentHandlingValue.None);

		/// <summary>
		/// Unlike most string options in this file, this option and WebViewLibraryName default to
		/// fixed, non-null file names.
		/// </summary>
		public static OptWebViewStylesheetName WebViewStylesheetName = new OptWebViewStylesheetName("oit.css");

		public static OptWebViewLibraryName WebViewLibraryName = new OptWebViewLibraryName("oit.js");

		public static OptRawTextBufferSize RawTextBufferSize = new OptRawTextBufferSize(0x10000u);

		/// <summary>
		/// The default is 5000u, unboxed as uint and sent as int.
		/// </summary>
		public static OptVectorObjectLimit VectorObjectLimit = new OptVectorObjectLimit(5000u);

		/// <summary>
		/// The colour is built as ColorInfo(0, 0, 0), in the argument order that ColorInfo's
		/// constructor takes. It goes out through OITOptionValue, as TransparencyColor does.
		/// </summary>
		public static OptRedactionColor RedactionColor = new OptRedactionColor(new ColorInfo(0, 0, 0));

		public static OptRedactionLabelsVisible RedactionLabelsVisible = new OptRedactionLabelsVisible(false);

		/// <summary>
		/// Null default; OptRedactionLabelFont has an empty SetOption.
		/// </summary>
		public static OptRedactionLabelFont RedactionLabelFont = new OptRedactionLabelFont(null);

		public static OptRedactionsEnabled RedactionsEnabled = new OptRedactionsEnabled(false);

		/// <summary>
		/// The default is a FontInfo naming a font at size 18. OptMarginTextFont has an empty
		/// SetOption.
		/// </summary>
		public static OptMarginTextFont MarginTextFont = new OptMarginTextFont(new FontInfo("Arial", 18));

		/// <summary>
		/// Null default; OptMarginText has an empty SetOption.
		/// </summary>
		public static OptMarginText MarginText = new OptMarginText(null);

		/// <summary>
		/// Constructor for options that forward their value themselves in SetOption. It passes
		/// every argument to OptionImpl unchanged.
		/// </summary>
		internal Options(string strOptionName, string strOptDesc, System.Object objDefault, OptionScopeValue scope, System.Type datatype, OutsideInProducts products)
			: base(strOptionName, strOptDesc, objDefault, scope, datatype, products)
		{
		}

		/// <summary>
		/// Constructor for options tagged with a SpecialOptionsValue. In this file, every option
		/// built with it has an empty SetOption.
		/// </summary>
		internal Options(string strOptionName, string strOptDesc, System.Object objDefault, OptionScopeValue scope, System.Type datatype, OutsideInProducts products, SpecialOptionsValue Specialflag)
			: base(strOptionName, strOptDesc, objDefault, scope, datatype, products, Specialflag)
		{
		}

		/// <summary>
		/// Every subclass here overrides this method. This empty body is all that Options itself
		/// contributes.
		/// </summary>
		internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
		{
		}

		/// <summary>
		/// Gives callers the registered options without letting them add or remove any.
		/// </summary>
		public static ReadOnlyCollection<Options> EnumerateOptions()
		{
			// AsReadOnly wraps m_idMap and does not copy it. Because the list holds the instances
			// captured by the static constructor, assigning a new object to one of the public
			// static fields later does not change what is enumerated.
			return m_idMap.AsReadOnly();
		}

		/// <summary>
		/// A Global option offered to all exports whose value is an OILogLevel.
		/// </summary>
		public class OptMaxLogLevel : Options
		{
			/// <summary>
			/// The identifier under which DASetOption receives the log level.
			/// </summary>
			private const int OIT_LOGLEVEL = 500;
			internal OptMaxLogLevel(System.Object objDefault)
				: base("MaxLogLevel", "This option determines the maximum log levelof logging messages sent to oi.dll", objDefault, OptionScopeValue.Global, typeof(OILogLevel), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// (int) unboxes the boxed OILogLevel directly to int, which the runtime allows
				// because int is the enum's underlying type. For example, Error is sent as 4.
				lnk.DASetOption(hdl, OIT_LOGLEVEL, (int)optval);
			}
		}

		public class OptDefaultInputCharacterSet : Options
		{
			const int SCCOPT_DEFAULTINPUTCHARSET = 342980;
			internal OptDefaultInputCharacterSet(System.Object objDefault)
				: base("DefaultInputCharacterSet", "Default Input Character Set", objDefault, OptionScopeValue.Global, typeof(DefaultInputCharacterSetValue), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sends the enum's int value unchanged; for example, Utf8 goes out as 0xB000B, and
				// the Mac members arrive as negative ints.
				lnk.DASetOption(hdl, SCCOPT_DEFAULTINPUTCHARSET, (int)optval);
			}
		}

		public class OptUnmappableCharacter : Options
		{
			private const int SCCOPT_UNMAPPABLECHAR = 98;
			internal OptUnmappableCharacter(System.Object objDefault)
				: base("UnmappableCharacter", "Unmappable Character", objDefault, OptionScopeValue.Output, typeof(ushort), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, Object optval)
			{
				// Unboxes the ushort and reinterprets it as short. The default 0x2A is sent as 42,
				// but any value of 0x8000 or more arrives negative; for example, 0xFFFF is sent as
				// -1.
				lnk.DASetOption(hdl, SCCOPT_UNMAPPABLECHAR, (short)(ushort)optval);
			}
		}

		public class OptUnicodeByteOrder : Options
		{
			const int SCCOPT_EX_CHARBYTEORDER = 31;
			internal OptUnicodeByteOrder(System.Object objDefault)
				: base("UnicodeByteOrder", "This option determines the byte order of Unicode characters in the output files when Unicode is chosen as the output character set.", objDefault, OptionScopeValue.Output, typeof(UnicodeByteOrderValue), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, Object optval)
			{
				// Only HTMLExport lists this option. The default, FromTemplate, is sent as 0.
				lnk.DASetOption(hdl, SCCOPT_EX_CHARBYTEORDER, (int)optval);
			}
		}

		public class OptOutputCharacterSet : Options
		{
			const int SCCOPT_EX_OUTPUTCHARACTERSET = 1;
			internal OptOutputCharacterSet(System.Object objDefault)
				: base("OutputCharacterSet", "Character set to be used in output file", objDefault, OptionScopeValue.Output, typeof(OutputCharacterSetValue), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, Object optval)
			{
				// Sends the OutputCharacterSetValue as int; for example, Windows1252 goes out as
				// 0x14E40000.
				lnk.DASetOption(hdl, SCCOPT_EX_OUTPUTCHARACTERSET, (int)optval);
			}
		}

		public class OptOutputChangeTracking : Options
		{
			const int SCCOPT_EX_CHANGETRACKING = 96;
			internal OptOutputChangeTracking(System.Object objDefault)
				: base("OutputChangeTracking", "Option to output change tracking information.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, Object optval)
			{
				// Because the value is unboxed as bool, the bool overload of DASetOption is the
				// one called.
				lnk.DASetOption(hdl, SCCOPT_EX_CHANGETRACKING, (bool)optval);
			}
		}

		public class OptEnableSearchableImages : Options
		{
			private const int SCCOPT_ENABLE_SEARCHABLE_IMAGES = 338883;
			internal OptEnableSearchableImages(System.Object objDefault)
				: base("EnableSearchableImages", "Enable the creation of searchable images.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport | OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, Object optval)
			{
				// Listed for ImageExport and WebViewExport. The bool is forwarded as is.
				lnk.DASetOption(hdl, SCCOPT_ENABLE_SEARCHABLE_IMAGES, (bool)optval);
			}
		}

		public class OptCollapseWhiteSpace : Options
		{
			const int SCCOPT_EX_COLLAPSEWHITESPACE = 51;
			internal OptCollapseWhiteSpace(System.Object objDefault)
				: base("CollapseWhiteSpace", "Option to delete whitespace from Output document.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sends the unboxed bool; the default false goes out as false.
				lnk.DASetOption(hdl, SCCOPT_EX_COLLAPSEWHITESPACE, (bool)optval);
			}
		}

		public class OptExtractEmbeddedFiles : Options
		{
			const int SCCOPT_EX_EXTRACTEMBEDDEDFILES = 94;
			internal OptExtractEmbeddedFiles(System.Object objDefault)
				: base("ExtractEmbeddedFiles", "Option to control extraction of attached documents", objDefault, OptionScopeValue.Input, typeof(ExtractEmbeddedFilesValue), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Input scope. Off is sent as 1, Convert as 2 and Binary as 3.
				lnk.DASetOption(hdl, SCCOPT_EX_EXTRACTEMBEDDEDFILES, (int)optval);
			}
		}

		public class OptHTMLFlavor : Options
		{
			const int SCCOPT_EX_FLAVOR = 7;
			internal OptHTMLFlavor(System.Object objDefault)
				: base("HTMLFlavor", "Option to tailor the html output to a specific browser", objDefault, OptionScopeValue.Output, typeof(HTMLFlavorValue), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sends the sparse HTMLFlavorValue number; for example, MS40 goes out as 34.
				lnk.DASetOption(hdl, SCCOPT_EX_FLAVOR, (int)optval);
			}
		}

		public class OptHTMLOutputFormatting : Options
		{
			private const int SCCOPT_EX_NOSOURCEFORMATTING = 33;
			internal OptHTMLOutputFormatting(System.Object objDefault)
				: base("HTMLOutputFormatting", "Option to turn off writing characters to make output more readable.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_EX_NOSOURCEFORMATTING, (bool)optval);
			}
		}

		public class OptShowHiddenText : Options
		{
			const int SCCOPT_EX_SHOWHIDDENTEXT = 79;
			internal OptShowHiddenText(System.Object objDefault)
				: base("ShowHiddenText", "Option to output hidden text.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The default false is forwarded when this option is applied with its default.
				lnk.DASetOption(hdl, SCCOPT_EX_SHOWHIDDENTEXT, (bool)optval);
			}
		}

		public class OptSimpleStyleNames : Options
		{
			const int SCCOPT_EX_SIMPLESTYLENAMES = 36;
			internal OptSimpleStyleNames(System.Object objDefault)
				: base("SimpleStyleNames", "Option to generate names that may not be unique, but are easy to read.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_EX_SIMPLESTYLENAMES, (bool)optval);
			}
		}

		public class OptShowHiddenSpreadSheetData : Options
		{
			const int SCCOPT_EX_SHOWHIDDENSSDATA = 95;
			internal OptShowHiddenSpreadSheetData(System.Object objDefault)
				: base("ShowHiddenSpreadSheetData", "Option to output hidden rows, columns and sheets in spreadsheets.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The only bool option before the image settings whose mask lists HTML, image and
				// PDF export together.
				lnk.DASetOption(hdl, SCCOPT_EX_SHOWHIDDENSSDATA, (bool)optval);
			}
		}

		public class OptProductString : Options
		{
			private const int SCCOPT_PRODUCTSTRING = 338492;
			internal OptProductString(System.Object objDefault)
				: base("ProductString", "option to configure the product string that is output in export products", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// String options send (string)optval. A value of any other type, such as a boxed
				// int, throws InvalidCastException before DASetOption is reached.
				lnk.DASetOption(hdl, SCCOPT_PRODUCTSTRING, (string)optval);
			}
		}

		public class OptVersionString : Options
		{
			private const int SCCOPT_VERSIONSTRING = 338493;
			internal OptVersionString(System.Object objDefault)
				: base("VersionString", "option to version the product string that is output in export products", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_VERSIONSTRING, (string)optval);
			}
		}

		public class OptDatePlaceholder : Options
		{
			private const int SCCOPT_DATEPLACEHOLDER = 338494;
			internal OptDatePlaceholder(System.Object objDefault)
				: base("DatePlaceholder", "option to configure the date placeholder string that is output in export products", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The placeholder string is forwarded as given. With the default null, null is
				// what reaches DASetOption.
				lnk.DASetOption(hdl, SCCOPT_DATEPLACEHOLDER, (string)optval);
			}
		}

		public class OptTimePlaceholder : Options
		{
			const int SCCOPT_TIMEPLACEHOLDER = 338495;
			internal OptTimePlaceholder(System.Object objDefault)
				: base("TimePlaceholder", "option to configure the time placeholder string that is output in export products", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_TIMEPLACEHOLDER, (string)optval);
			}
		}

		/// <summary>
		/// Passes its ShortDateFormat to OptionImpl together with
		/// SpecialOptionsValue.DateOrderFormat. Its SetOption below sends nothing.
		/// </summary>
		public class OptDateFormat : Options
		{
			internal OptDateFormat(System.Object objDefault)
				: base("DateFormat", "Option to control Date format", objDefault, OptionScopeValue.Global, typeof(ShortDateFormat), OutsideInProducts.AllExports, SpecialOptionsValue.DateOrderFormat)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptFallbackFormat : Options
		{
			const int SCCOPT_FALLBACKFORMAT = 2;
			internal OptFallbackFormat(System.Object objDefault)
				: base("FallbackFormat", "Option to control how unknown files are handled", objDefault, OptionScopeValue.Global, typeof(FallbackFormatValue), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Global scope. Text goes out as 0x492 and None as 0x7CE.
				lnk.DASetOption(hdl, SCCOPT_FALLBACKFORMAT, (int)optval);
			}
		}

		public class OptExtractXMPMetadata : Options
		{
			const int SCCOPT_EXTRACTXMPMETADATA = 127;
			internal OptExtractXMPMetadata(System.Object objDefault)
				: base("ExtractXMPMetadata", "Option to extract XMP metadata as raw XMP data from filter.", objDefault, OptionScopeValue.Input, typeof(bool), OutsideInProducts.SearchExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Input scope, listed for search and XML export only.
				lnk.DASetOption(hdl, SCCOPT_EXTRACTXMPMETADATA, (bool)optval);
			}
		}

		public class OptParseXMPMetadata : Options
		{
			private const int SCCOPT_PARSEXMPMETADATA = 338786;
			internal OptParseXMPMetadata(System.Object objDefault)
				: base("ParseXMPMetadata", "Option to parse XMP metadata from filter.", objDefault, OptionScopeValue.Input, typeof(bool), OutsideInProducts.HTMLExport | OutsideInProducts.SearchExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Shares Input scope with ExtractXMPMetadata, and its mask also adds HTMLExport.
				lnk.DASetOption(hdl, SCCOPT_PARSEXMPMETADATA, (bool)optval);
			}
		}

		/// <summary>
		/// Built with SpecialOptionsValue.FIFlagsOption, the same flag OptPerformCSVIdentfication
		/// uses. Its SetOption below is empty.
		/// </summary>
		public class OptPerformExtendedFI : Options
		{
			internal OptPerformExtendedFI(System.Object objDefault)
				: base("PerformExtendedFI", "Option to control level of file identification to be performed", objDefault, OptionScopeValue.Global, typeof(bool), OutsideInProducts.AllExports, SpecialOptionsValue.FIFlagsOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptPerformCSVIdentfication : Options
		{
			internal OptPerformCSVIdentfication(System.Object objDefault)
				: base("PerformCSVIdentfication", "Option to control file identification of CSV Text Files", objDefault, OptionScopeValue.Global, typeof(bool), OutsideInProducts.AllExports, SpecialOptionsValue.FIFlagsOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptLotusNotesDirectory : Options
		{
			const int SCCOPT_LOTUSNOTUSDIRECTORY = 132;
			internal OptLotusNotesDirectory(System.Object objDefault)
				: base("LotusNotesDirectory", "Path to the Lotus Notes Installation", objDefault, OptionScopeValue.Global, typeof(string), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// A Global path string, sent as given, including null.
				lnk.DASetOption(hdl, SCCOPT_LOTUSNOTUSDIRECTORY, (string)optval);
			}
		}

		public class OptPDFReorderBiDi : Options
		{
			private const int SCCOPT_PDF_FILTER_REORDER_BIDI = 338791;
			internal OptPDFReorderBiDi(System.Object objDefault)
				: base("PDFReorderBiDi", "^COMM_PDF_FILTER_REORDER_BIDI", objDefault, OptionScopeValue.Global, typeof(PDFReorderBiDiValue), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sends StandardBiDi as 0 and ReorderedBiDi as 1.
				lnk.DASetOption(hdl, SCCOPT_PDF_FILTER_REORDER_BIDI, (int)optval);
			}
		}

		public class OptPDFWordSpacingFactor : Options
		{
			private const int SCCOPT_PDF_FILTER_WORD_DELIM_FRACTION = 338795;
			internal OptPDFWordSpacingFactor(System.Object objDefault)
				: base("PDFWordSpacingFactor", "Option to specify the spacing threshold to detect word breaks in PDF documents", objDefault, OptionScopeValue.Global, typeof(float), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Unboxes the float and calls the float overload; the default is sent as 0.85F.
				lnk.DASetOption(hdl, SCCOPT_PDF_FILTER_WORD_DELIM_FRACTION, (float)optval);
			}
		}

		public class OptPDFInputMaxEmbeddedObjects : Options
		{
			private const int SCCID_PDF_FILTER_MAX_EMBEDDED_OBJECTS = 338796;
			internal OptPDFInputMaxEmbeddedObjects(System.Object objDefault)
				: base("PDFInputMaxEmbeddedObjects", "Option to specify the maximum number of embedded objects that will be output by the PDF filter.", objDefault, OptionScopeValue.Input, typeof(uint), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// (int)(uint) first unboxes the uint and then converts it to int. In an unchecked
				// context, a value above int.MaxValue wraps; for example, 4294967295u is sent as
				// -1. Unboxing straight to int would throw for a boxed uint.
				lnk.DASetOption(hdl, SCCID_PDF_FILTER_MAX_EMBEDDED_OBJECTS, (int)(uint)optval);
			}
		}

		public class OptPDFInputMaxVectorPaths : Options
		{
			private const int SCCID_PDF_FILTER_MAX_VECTOR_PATHS = 338797;
			internal OptPDFInputMaxVectorPaths(System.Object objDefault)
				: base("PDFInputMaxVectorPaths", "Option to specify the maximum number of vector path drawings that will be output by the PDF filter.", objDefault, OptionScopeValue.Input, typeof(uint), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Uses the same uint-to-int path as PDFInputMaxEmbeddedObjects; the default 0u is
				// sent as 0.
				lnk.DASetOption(hdl, SCCID_PDF_FILTER_MAX_VECTOR_PATHS, (int)(uint)optval);
			}
		}

		public class OptTimeZoneOffset : Options
		{
			private const int SCCOPT_TIMEZONE = 338691;
			internal OptTimeZoneOffset(System.Object objDefault)
				: base("TimeZoneOffset", "Option to specify the time zone offset from GMT to display times in", objDefault, OptionScopeValue.Global, typeof(int), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Unboxes an int directly, so a negative offset such as -300 is sent unchanged.
				lnk.DASetOption(hdl, SCCOPT_TIMEZONE, (int)optval);
			}
		}

		public class OptTimeZoneId : Options
		{
			private const int SCCOPT_TIMEZONEID = 338692;
			internal OptTimeZoneId(System.Object objDefault)
				: base("TimeZoneId", "This option allows the developer to set a particular time zone to be used for email dates.  Daylight savings time is taken into account.", objDefault, OptionScopeValue.Global, typeof(string), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The zone identifier string is forwarded as given, with null passed through.
				lnk.DASetOption(hdl, SCCOPT_TIMEZONEID, (string)optval);
			}
		}

		/// <summary>
		/// Tagged SpecialOptionsValue.FormatFlagsOption, like OptStrictFile. Its SetOption below
		/// sends nothing.
		/// </summary>
		public class OptISODateTimes : Options
		{
			internal OptISODateTimes(System.Object objDefault)
				: base("ISODateTimes", "Option to have Date and Time values converted to the ISO 8601 standard", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.AllExports, SpecialOptionsValue.FormatFlagsOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptStrictFile : Options
		{
			internal OptStrictFile(System.Object objDefault)
				: base("StrictFile", "Option to prevent opening embedded files from non-fully qualified path or URL", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.SearchExport | OutsideInProducts.XMLExport, SpecialOptionsValue.FormatFlagsOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptIgnorePassword : Options
		{
			private const int SCCOPT_IGNORE_PASSWORD = 273253;
			internal OptIgnorePassword(System.Object objDefault)
				: base("IgnorePassword", "Option to disable the password verification of files where the contents can be processed without validation of the password.", objDefault, OptionScopeValue.Global, typeof(bool), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// A Global bool for all exports, forwarded unchanged.
				lnk.DASetOption(hdl, SCCOPT_IGNORE_PASSWORD, (bool)optval);
			}
		}

		public class OptBiDiReorderMethod : Options
		{
			private const int SCCOPT_REORDERMETHOD = 338731;
			internal OptBiDiReorderMethod(System.Object objDefault)
				: base("BiDiReorderMethod", "option to control how the technology reorders bidirectional text", objDefault, OptionScopeValue.Input, typeof(BiDiReorderMethodValue), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_REORDERMETHOD, (int)optval);
			}
		}

		public class OptIECondCommentMode : Options
		{
			private const int SCCOPT_HTML_COND_COMMENT_MODE = 338792;
			internal OptIECondCommentMode(System.Object objDefault)
				: base("IECondCommentMode", "Option to control special types of comment that will be read by particular versions of browsers or other products.", objDefault, OptionScopeValue.Input, typeof(IECondCommentFlagValues), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// A combined flag value is sent as one int; for example, IE5 | IE7 is sent as 5.
				lnk.DASetOption(hdl, SCCOPT_HTML_COND_COMMENT_MODE, (int)optval);
			}
		}

		public class OptShowArchiveFullPath : Options
		{
			private const int SCCOPT_ARCFULLPATH = 338589;
			internal OptShowArchiveFullPath(System.Object objDefault)
				: base("ShowArchiveFullPath", "^COMM_ARCFULLPATH", objDefault, OptionScopeValue.Input, typeof(bool), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_ARCFULLPATH, (bool)optval);
			}
		}

		public class OptGenerateExcelRevisions : Options
		{
			private const int SCCOPT_GENERATEEXCELREVISIONS = 273265;
			internal OptGenerateExcelRevisions(System.Object objDefault)
				: base("GenerateExcelRevisions", "This option controls extraction of tracked changes from Excel files.", objDefault, OptionScopeValue.Input, typeof(bool), OutsideInProducts.HTMLExport | OutsideInProducts.SearchExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Input scope; listed for HTML, search and XML export.
				lnk.DASetOption(hdl, SCCOPT_GENERATEEXCELREVISIONS, (bool)optval);
			}
		}

		public class OptProcessOLEEmbeddingMode : Options
		{
			private const int SCCOPT_PROCESS_OLE_EMBEDDINGS = 133;
			internal OptProcessOLEEmbeddingMode(System.Object objDefault)
				: base("ProcessOLEEmbeddingMode", "Option to control which embeddings are to be processed as native (OLE) documents and which are processed using the alternate graphic in Powerpoint '97-2003 files.", objDefault, OptionScopeValue.Global, typeof(ProcessOLEEmbeddingModeValue), OutsideInProducts.SearchExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Unboxes to ProcessOLEEmbeddingModeValue, converts to int and then narrows to
				// short. The three defined values, 0 to 2, fit in a short unchanged. Unboxing the
				// object straight to short would throw.
				lnk.DASetOption(hdl, SCCOPT_PROCESS_OLE_EMBEDDINGS, (short)(int)(ProcessOLEEmbeddingModeValue)optval);
			}
		}

		public class OptDropPDFHyphens : Options
		{
			private const int SCCOPT_PDF_FILTER_DROPHYPHENS = 338793;
			internal OptDropPDFHyphens(System.Object objDefault)
				: base("DropPDFHyphens", "This option controls whether or not the PDF filter will drop hyphens at the end of a line.", objDefault, OptionScopeValue.Input, typeof(bool), OutsideInProducts.HTMLExport | OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Input scope; listed for HTML and search export.
				lnk.DASetOption(hdl, SCCOPT_PDF_FILTER_DROPHYPHENS, (bool)optval);
			}
		}

		public class OptTreatHtmlDisplayNoneAsVisible : Options
		{
			private const int SCCOPT_TREAT_HTML_DISPLAY_NONE_AS_VISIBLE = 338799;
			internal OptTreatHtmlDisplayNoneAsVisible(System.Object objDefault)
				: base("TreatHtmlDisplayNoneAsVisible", "Option to set html display none as visible", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Listed for every export, with Output scope.
				lnk.DASetOption(hdl, SCCOPT_TREAT_HTML_DISPLAY_NONE_AS_VISIBLE, (bool)optval);
			}
		}

		public class OptApplyZLIBCompression : Options
		{
			private const int SCCOPT_APPLYFILTER = 87541;
			internal OptApplyZLIBCompression(System.Object objDefault)
				: base("ApplyZLIBCompression", "option to apply ZLIB compression to fonts and raster graphics while generating a PDF output file", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Listed only for PDFExport.
				lnk.DASetOption(hdl, SCCOPT_APPLYFILTER, (bool)optval);
			}
		}

		public class OptInterlacedGIFs : Options
		{
			private const int SCCOPT_GIF_INTERLACED = 17;
			internal OptInterlacedGIFs(System.Object objDefault)
				: base("InterlacedGIFs", "Option to enable creation of Interlaced GIFs", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_GIF_INTERLACED, (bool)optval);
			}
		}

		public class OptCropToContent : Options
		{
			private const int SCCOPT_GRAPHIC_CROPPING = 104;
			internal OptCropToContent(System.Object objDefault)
				: base("CropToContent", "option to enable cropping to content", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The bool is turned into one of two ints: true sends 0 (CropToContent) and false
				// sends -1 (NoCropping).
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_CROPPING, (bool)optval ? (int)CropToContentValue.CropToContent : (int)CropToContentValue.NoCropping);
			}

			/// <summary>
			/// Private to this option. Its two members are the only values SetOption sends.
			/// </summary>
			private enum CropToContentValue
			{
				NoCropping = -1,
				CropToContent = 0,
			}
		}

		public class OptGraphicHeight : Options
		{
			private const int SCCOPT_GRAPHIC_HEIGHT = 5;
			internal OptGraphicHeight(System.Object objDefault)
				: base("GraphicHeight", "Absolute height in pixels for exported images", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.ImageExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Uint unboxed and then converted to int; for example, 1024u is sent as 1024.
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_HEIGHT, (int)(uint)optval);
			}
		}

		public class OptGraphicHeightLimit : Options
		{
			private const int SCCOPT_GRAPHIC_HEIGHTLIMIT = 40;
			internal OptGraphicHeightLimit(System.Object objDefault)
				: base("GraphicHeightLimit", "Graphic height limit in pixels for exported images", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.WebViewExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_HEIGHTLIMIT, (int)(uint)optval);
			}
		}

		public class OptGraphicOutputDPI : Options
		{
			private const int SCCOPT_GRAPHIC_OUTPUTDPI = 34;
			internal OptGraphicOutputDPI(System.Object objDefault)
				: base("GraphicOutputDPI", "Output DPI for exported images", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The default 96u is sent as 96.
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_OUTPUTDPI, (int)(uint)optval);
			}
		}

		public class OptGraphicXDPI : Options
		{
			private const int SCCOPT_GRAPHIC_XDPI = 25;
			internal OptGraphicXDPI(System.Object objDefault)
				: base("GraphicXDPI", "Output X DPI for exported images", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_XDPI, (int)(uint)optval);
			}
		}

		public class OptGraphicYDPI : Options
		{
			private const int SCCOPT_GRAPHIC_YDPI = 26;
			internal OptGraphicYDPI(System.Object objDefault)
				: base("GraphicYDPI", "Output Y DPI for exported images", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_YDPI, (int)(uint)optval);
			}
		}

		public class OptGraphicSizeLimit : Options
		{
			private const int SCCOPT_GRAPHIC_SIZELIMIT = 38;
			internal OptGraphicSizeLimit(System.Object objDefault)
				: base("GraphicSizeLimit", "Graphic size limit in pixels for exported images", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.WebViewExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_SIZELIMIT, (int)(uint)optval);
			}
		}

		public class OptTransparencyColor : Options
		{
			private const int SCCOPT_GRAPHIC_TRANSPARENCYCOLOR = 103;
			internal OptTransparencyColor(System.Object objDefault)
				: base("TransparencyColor", "Transparency Color", objDefault, OptionScopeValue.Output, typeof(ColorInfo), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sends what OITOptionValue computes from the ColorInfo, not the ColorInfo object
				// itself.
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_TRANSPARENCYCOLOR, ((ColorInfo)optval).OITOptionValue());
			}
		}

		public class OptGraphicWidth : Options
		{
			private const int SCCOPT_GRAPHIC_WIDTH = 4;
			internal OptGraphicWidth(System.Object objDefault)
				: base("GraphicWidth", "Absolute width in pixels for exported images", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.ImageExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Same uint-to-int conversion as GraphicHeight; the default 0u is sent as 0.
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_WIDTH, (int)(uint)optval);
			}
		}

		public class OptGraphicWidthLimit : Options
		{
			private const int SCCOPT_GRAPHIC_WIDTHLIMIT = 39;
			internal OptGraphicWidthLimit(System.Object objDefault)
				: base("GraphicWidthLimit", "Graphic width limit in pixels for exported images", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.WebViewExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_WIDTHLIMIT, (int)(uint)optval);
			}
		}

		public class OptGraphicRenderAsPage : Options
		{
			private const int SCCOPT_GRAPHIC_RENDERASPAGE = 128;
			internal OptGraphicRenderAsPage(System.Object objDefault)
				: base("GraphicRenderAsPage", "Option to fit the image to the size of the page.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_RENDERASPAGE, (bool)optval);
			}
		}

		public class OptGraphicSizeMethod : Options
		{
			private const int SCCOPT_GRAPHIC_SIZEMETHOD = 30;
			internal OptGraphicSizeMethod(System.Object objDefault)
				: base("GraphicSizeMethod", "^DESC_GRAPHICOUTPUTDPI", objDefault, OptionScopeValue.Output, typeof(GraphicSizeMethodValue), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The chosen sizing method goes out as its int; the default, SmoothSizing, is sent
				// as 1.
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_SIZEMETHOD, (int)optval);
			}
		}

		/// <summary>
		/// The first of five TIFF options that share SpecialOptionsValue.TiffOptions. None of their
		/// SetOption methods sends anything.
		/// </summary>
		public class OptTIFFColorSpace : Options
		{
			internal OptTIFFColorSpace(System.Object objDefault)
				: base("TIFFColorSpace", "", objDefault, OptionScopeValue.Output, typeof(TIFFColorSpaceValue), OutsideInProducts.ImageExport, SpecialOptionsValue.TiffOptions)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptTIFFCompression : Options
		{
			internal OptTIFFCompression(System.Object objDefault)
				: base("TIFFCompression", "", objDefault, OptionScopeValue.Output, typeof(TIFFCompressionValue), OutsideInProducts.ImageExport, SpecialOptionsValue.TiffOptions)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptTIFFMultiPage : Options
		{
			internal OptTIFFMultiPage(System.Object objDefault)
				: base("TIFFMultiPage", "Option to generate multipage TIFF Files.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport, SpecialOptionsValue.TiffOptions)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptTIFFByteOrder : Options
		{
			internal OptTIFFByteOrder(System.Object objDefault)
				: base("TIFFByteOrder", "Option to set the byte order used within the output file when exporting to the TIFF destination file format.", objDefault, OptionScopeValue.Output, typeof(TIFFByteOrderValue), OutsideInProducts.ImageExport, SpecialOptionsValue.TiffOptions)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptTIFFFillOrder : Options
		{
			internal OptTIFFFillOrder(System.Object objDefault)
				: base("TIFFFillOrder", "", objDefault, OptionScopeValue.Output, typeof(TIFFFillOrderValue), OutsideInProducts.ImageExport, SpecialOptionsValue.TiffOptions)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptJPEGQuality : Options
		{
			private const int SCCOPT_JPEG_QUALITY = 18;
			internal OptJPEGQuality(System.Object objDefault)
				: base("JPEGQuality", "Quality of the JPEG on a scale of 1-100 where 100 is the best (no lossyness)", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sent as an int; the default 100u goes out as 100.
				lnk.DASetOption(hdl, SCCOPT_JPEG_QUALITY, (int)(uint)optval);
			}
		}

		public class OptQuickThumbnail : Options
		{
			private const int SCCOPT_QUICKTHUMBNAIL = 130;
			internal OptQuickThumbnail(System.Object objDefault)
				: base("QuickThumbnail", "Option to render scaled images with a focus on speed and reduced overall memory usage.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Listed only for ImageExport; the default true is forwarded as true.
				lnk.DASetOption(hdl, SCCOPT_QUICKTHUMBNAIL, (bool)optval);
			}
		}

		public class OptImagePassthrough : Options
		{
			private const int SCCOPT_IMAGE_PASSTHROUGH = 87547;
			internal OptImagePassthrough(System.Object objDefault)
				: base("ImagePassthrough", "Option to allow certain files to circumvent the normal filtering process.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_IMAGE_PASSTHROUGH, (bool)optval);
			}
		}

		public class OptAcceptAlternateGraphics : Options
		{
			private const int SCCOPT_ACCEPT_ALT_GRAPHICS = 93;
			internal OptAcceptAlternateGraphics(System.Object objDefault)
				: base("AcceptAlternateGraphics", "Option to extract GIF,JPEG and PNG embeddings rather than converting them.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Listed only for XMLExport.
				lnk.DASetOption(hdl, SCCOPT_ACCEPT_ALT_GRAPHICS, (bool)optval);
			}
		}

		public class OptOutputGraphicType : Options
		{
			private const int SCCOPT_GRAPHIC_TYPE = 6;
			internal OptOutputGraphicType(System.Object objDefault)
				: base("OutputGraphicType", "Option to control which graphics are generated.", objDefault, OptionScopeValue.Input, typeof(OutputGraphicTypeValue), OutsideInProducts.HTMLExport | OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Input scope. The graphic type code is sent as its int value; for example, PNG
				// goes out as 0x626.
				lnk.DASetOption(hdl, SCCOPT_GRAPHIC_TYPE, (int)optval);
			}
		}

		public class OptDetectGrayScaleAsColor : Options
		{
			private const int SCCOPT_GRAYSCALE_TO_COLOR = 129;
			internal OptDetectGrayScaleAsColor(System.Object objDefault)
				: base("DetectGrayScaleAsColor", "Option to export grayscale content to color JPEGs or not.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_GRAYSCALE_TO_COLOR, (bool)optval);
			}
		}

		public class OptPageFitMode : Options
		{
			internal OptPageFitMode(System.Object objDefault)
				: base("PageFitMode", "Option to scale a database file to a certain percent or to a page width or height", objDefault, OptionScopeValue.Output, typeof(PageFitModeValue), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport, SpecialOptionsValue.PrintFitModeOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		/// <summary>
		/// RenderGridlines and RenderHeadings each carry their own SpecialOptionsValue and have
		/// empty SetOption methods.
		/// </summary>
		public class OptRenderGridlines : Options
		{
			internal OptRenderGridlines(System.Object objDefault)
				: base("RenderGridlines", "Option to generate lines between cells in the rendered images", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport, SpecialOptionsValue.RenderGridlineOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptRenderHeadings : Options
		{
			internal OptRenderHeadings(System.Object objDefault)
				: base("RenderHeadings", "Option to print headings in the rendered images", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport, SpecialOptionsValue.RenderHeadingsOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptGridMaxPageHeight : Options
		{
			private const int SCCOPT_MAXSSDBPAGEHEIGHT = 101;
			internal OptGridMaxPageHeight(System.Object objDefault)
				: base("GridMaxPageHeight", "option to change the height of a page to match the scaled size of the page being rendered - within limits", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// GridMaxPageHeight and GridMaxPageWidth both send a uint converted to int, and
				// their default 0u is sent as 0.
				lnk.DASetOption(hdl, SCCOPT_MAXSSDBPAGEHEIGHT, (int)(uint)optval);
			}
		}

		public class OptGridMaxPageWidth : Options
		{
			private const int SCCOPT_MAXSSDBPAGEWIDTH = 100;
			internal OptGridMaxPageWidth(System.Object objDefault)
				: base("GridMaxPageWidth", "option to change the width of a page to match the scaled size of the page being rendered - within limits", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_MAXSSDBPAGEWIDTH, (int)(uint)optval);
			}
		}

		public class OptPageDirection : Options
		{
			private const int SCCOPT_SSPRINTDIRECTION = 338192;
			internal OptPageDirection(System.Object objDefault)
				: base("PageDirection", "Option to control the pattern in which the pages are rendered, either across first and then down, or down first and then across", objDefault, OptionScopeValue.Output, typeof(PageDirectionValue), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Across is sent as 0, and Down, the default, as 1.
				lnk.DASetOption(hdl, SCCOPT_SSPRINTDIRECTION, (int)optval);
			}
		}

		public class OptPageScalePercent : Options
		{
			private const int SCCOPT_SSPRINTSCALEPERCENT = 338189;
			internal OptPageScalePercent(System.Object objDefault)
				: base("PageScalePercent", "Option to scale spreadsheet", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// A scale such as 75u is sent as 75; nothing here checks the range.
				lnk.DASetOption(hdl, SCCOPT_SSPRINTSCALEPERCENT, (int)(uint)optval);
			}
		}

		public class OptFitHeightToPages : Options
		{
			private const int SCCOPT_SSPRINTSCALEXHIGH = 338190;
			internal OptFitHeightToPages(System.Object objDefault)
				: base("FitHeightToPages", "Option to specify number of vertical pages", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// FitHeightToPages goes out under SCCOPT_SSPRINTSCALEXHIGH and FitWidthToPages
				// under SCCOPT_SSPRINTSCALEXWIDE, both as int.
				lnk.DASetOption(hdl, SCCOPT_SSPRINTSCALEXHIGH, (int)(uint)optval);
			}
		}

		public class OptFitWidthToPages : Options
		{
			private const int SCCOPT_SSPRINTSCALEXWIDE = 338191;
			internal OptFitWidthToPages(System.Object objDefault)
				: base("FitWidthToPages", "Option to specify number of horizontal pages", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_SSPRINTSCALEXWIDE, (int)(uint)optval);
			}
		}

		public class OptShowHiddenCells : Options
		{
			private const int SCCOPT_SSSHOWHIDDENCELLS = 338195;
			internal OptShowHiddenCells(System.Object objDefault)
				: base("ShowHiddenCells", "Option to show hidden cells in Spreadsheets", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_SSSHOWHIDDENCELLS, (bool)optval);
			}
		}

		public class OptShowColumnHeadings : Options
		{
			private const int SCCOPT_EX_SSDBROWCOLHEADINGS = 106;
			internal OptShowColumnHeadings(System.Object objDefault)
				: base("ShowColumnHeadings", "Option to show column headings in spreadhseet and database files", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_EX_SSDBROWCOLHEADINGS, (bool)optval);
			}
		}

		public class OptBorderMode : Options
		{
			private const int SCCOPT_EX_SSDBBORDERS = 107;
			internal OptBorderMode(System.Object objDefault)
				: base("BorderMode", "Option to determines how borders will be handled for spreadsheet and databasefiles.", objDefault, OptionScopeValue.Output, typeof(BorderModeValue), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// CreateIfMissing, the default, is sent as 0.
				lnk.DASetOption(hdl, SCCOPT_EX_SSDBBORDERS, (int)optval);
			}
		}

		public class OptSuppressEmptyCells : Options
		{
			private const int SCCID_FILTERNOBLANK = 273248;
			internal OptSuppressEmptyCells(System.Object objDefault)
				: base("SuppressEmptyCells", "Option to suppress blank cells to the right and bottom of the last data cell.", objDefault, OptionScopeValue.Input, typeof(bool), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Input scope, unlike the Output scope of the neighbouring spreadsheet options
				// ShowHiddenCells, ShowColumnHeadings and BorderMode.
				lnk.DASetOption(hdl, SCCID_FILTERNOBLANK, (bool)optval);
			}
		}

		public class OptIncludeRSMFSummary : Options
		{
			private const int SCCOPT_RSMF_INCLUDE_SUMMARY = 338881;
			internal OptIncludeRSMFSummary(System.Object objDefault)
				: base("IncludeRSMFSummary", "Option to include or exclude the summary sheet in an RSMF export", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_RSMF_INCLUDE_SUMMARY, (bool)optval);
			}
		}

		public class OptIncludeParticipantDetails : Options
		{
			private const int SCCOPT_RSMF_INCLUDE_PARTICIPANT_DETAILS = 338882;
			internal OptIncludeParticipantDetails(System.Object objDefault)
				: base("IncludeParticipantDetails", "Option to include or exclude participant details in an RSMF export", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Like IncludeRSMFSummary, this option is listed for all exports with Output
				// scope.
				lnk.DASetOption(hdl, SCCOPT_RSMF_INCLUDE_PARTICIPANT_DETAILS, (bool)optval);
			}
		}

		/// <summary>
		/// DefaultPageSize, DefaultPageMargins and PageRange are each built with their own
		/// SpecialOptionsValue and have empty SetOption methods.
		/// </summary>
		public class OptDefaultPageSize : Options
		{
			internal OptDefaultPageSize(System.Object objDefault)
				: base("DefaultPageSize", "Default Page Size", objDefault, OptionScopeValue.Output, typeof(PageInfo), OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport, SpecialOptionsValue.DefaultPageSizeOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptDefaultPageMargins : Options
		{
			internal OptDefaultPageMargins(System.Object objDefault)
				: base("DefaultPageMargins", "Default Page Margins", objDefault, OptionScopeValue.Output, typeof(Margins), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport, SpecialOptionsValue.DefaultPrintMarginOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptUseDocumentPageSettings : Options
		{
			private const int SCCOPT_USEDOCPAGESETTINGS = 337794;
			internal OptUseDocumentPageSettings(System.Object objDefault)
				: base("UseDocumentPageSettings", "Option to use the document's page layout information when rendering", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_USEDOCPAGESETTINGS, (bool)optval);
			}
		}

		public class OptPageRange : Options
		{
			internal OptPageRange(System.Object objDefault)
				: base("PageRange", "Print Range", objDefault, OptionScopeValue.Output, typeof(PageRange), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport, SpecialOptionsValue.PrintRangeOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptLinearizePDFOutput : Options
		{
			private const int SCCOPT_DOLINEARIZATION = 87543;
			internal OptLinearizePDFOutput(System.Object objDefault)
				: base("LinearizePDFOutput", "Option to produce linearized PDF Files", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_DOLINEARIZATION, (bool)optval);
			}
		}

		public class OptEmailHeaders : Options
		{
			internal OptEmailHeaders(System.Object objDefault)
				: base("EmailHeaders", "Customized Mime Headers", objDefault, OptionScopeValue.Output, typeof(MailHeaders), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport, SpecialOptionsValue.MailHeadersOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptAppendEmailAttachments : Options
		{
			private const int SCCOPT_EXPORTEMAILATTACHMENTS = 87546;
			internal OptAppendEmailAttachments(System.Object objDefault)
				: base("AppendEmailAttachments", "Option to output email attachments as PDF Files", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Listed only for PDFExport; the default false is forwarded as false.
				lnk.DASetOption(hdl, SCCOPT_EXPORTEMAILATTACHMENTS, (bool)optval);
			}
		}

		public class OptExportPresentationInformation : Options
		{
			private const int SCCOPT_VECPPTFLAGS = 338091;
			internal OptExportPresentationInformation(System.Object objDefault)
				: base("ExportPresentationInformation", "Option to generate Notes and Comments pages while exporting presentation files.", objDefault, OptionScopeValue.Output, typeof(ExportPresentationInformationValue), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sends the flag combination as one int under 338091; for example,
				// PresentationNotes | PresentationComments is sent as 3.
				lnk.DASetOption(hdl, SCCOPT_VECPPTFLAGS, (int)optval);
			}
		}

		public class OptDocumentIntelligenceFlags : Options
		{
			/// <summary>
			/// The same identifier, 338091, as SCCOPT_VECPPTFLAGS in
			/// OptExportPresentationInformation. Both options send their flags as an int under it.
			/// </summary>
			private const int SCCOPT_DOCINTELFLAGS = 338091;
			internal OptDocumentIntelligenceFlags(System.Object objDefault)
				: base("DocumentIntelligenceFlags", "Option to generate Notes and Comments pages while exporting files.", objDefault, OptionScopeValue.Output, typeof(DocumentIntelligenceFlagValues), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// A combination such as WPComments | WPChangeTracking is sent as 8 + 16 = 24.
				lnk.DASetOption(hdl, SCCOPT_DOCINTELFLAGS, (int)optval);
			}
		}

		public class OptStrokeOutText : Options
		{
			private const int SCCOPT_STROKE_TEXT = 138;
			internal OptStrokeOutText(System.Object objDefault)
				: base("StrokeOutText", "Option to stroke out (display as graphical primitives) text in an AutoCAD file.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_STROKE_TEXT, (bool)optval);
			}
		}

		public class OptRenderEmbeddedFonts : Options
		{
			private const int SCCOPT_RENDER_EMBEDDED_FONTS = 87549;
			internal OptRenderEmbeddedFonts(System.Object objDefault)
				: base("RenderEmbeddedFonts", "Option to disable the use of embedded fonts in PDF input files.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_RENDER_EMBEDDED_FONTS, (bool)optval);
			}
		}

		/// <summary>
		/// DefaultRenderFont, FontAliasList, EmbedFonts, FontDirectories and FontFilter are each
		/// built with a SpecialOptionsValue and send nothing from SetOption.
		/// </summary>
		public class OptDefaultRenderFont : Options
		{
			internal OptDefaultRenderFont(System.Object objDefault)
				: base("DefaultRenderFont", "Default Render Font", objDefault, OptionScopeValue.Output, typeof(FontInfo), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport, SpecialOptionsValue.DefaultPrintFontOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptFontAliasList : Options
		{
			internal OptFontAliasList(System.Object objDefault)
				: base("FontAliasList", "Option to set font aliases", objDefault, OptionScopeValue.Output, typeof(FontAliases), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport, SpecialOptionsValue.FontAliasOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptEmbedFonts : Options
		{
			internal OptEmbedFonts(System.Object objDefault)
				: base("EmbedFonts", "This option determines whether or not to automatically embed Adobe Standard Base 14 fonts.", objDefault, OptionScopeValue.Output, typeof(EmbedFontsValue), OutsideInProducts.PDFExport, SpecialOptionsValue.EmbedFontsOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptFontDirectories : Options
		{
			/// <summary>
			/// The declared value type is List&lt;DirectoryInfo&gt;, while the default given at the
			/// field is null.
			/// </summary>
			internal OptFontDirectories(System.Object objDefault)
				: base("FontDirectories", "option to specify one or more font directories where fonts are located for use by PDF Export.", objDefault, OptionScopeValue.Output, typeof(List<DirectoryInfo>), OutsideInProducts.HTMLExport | OutsideInProducts.ImageExport | OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport, SpecialOptionsValue.FontDirectoriesOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptFontFilter : Options
		{
			internal OptFontFilter(System.Object objDefault)
				: base("FontFilter", "This option allows the developer to specify a list of fonts to be included or excluded during the export process", objDefault, OptionScopeValue.Output, typeof(FontList), OutsideInProducts.PDFExport | OutsideInProducts.WebViewExport, SpecialOptionsValue.FontFilterOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptCJKUnifiedPreference : Options
		{
			private const int SCCOPT_CJKUNIFIEDPREFERENCE = 337800;
			internal OptCJKUnifiedPreference(System.Object objDefault)
				: base("CJKUnifiedPreference", "option to set qualifier strings when defining a Unicode CJK Unified Range Alias", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The qualifier string is forwarded as given.
				lnk.DASetOption(hdl, SCCOPT_CJKUNIFIEDPREFERENCE, (string)optval);
			}
		}

		public class OptWatermark : Options
		{
			internal OptWatermark(System.Object objDefault)
				: base("Watermark", "Watermarks", objDefault, OptionScopeValue.Output, typeof(Watermark), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport, SpecialOptionsValue.WatermarkOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptTempDirectory : Options
		{
			private const int SCCOPT_TEMPDIR = 338487;
			internal OptTempDirectory(System.Object objDefault)
				: base("TempDirectory", "Option to control where temporary files are created", objDefault, OptionScopeValue.Global, typeof(string), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_TEMPDIR, (string)optval);
			}
		}

		public class OptDocumentMemoryMode : Options
		{
			private const int SCCOPT_DOCUMENTMEMORYMODE = 338490;
			internal OptDocumentMemoryMode(System.Object objDefault)
				: base("DocumentMemoryMode", "Option to control maximum amount of memory that the technology may use to store the document's data.", objDefault, OptionScopeValue.Global, typeof(DocumentMemoryModeValue), OutsideInProducts.AllExports)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sends the memory mode, 1 to 5, as int; the default, Small, goes out as 2.
				lnk.DASetOption(hdl, SCCOPT_DOCUMENTMEMORYMODE, (int)optval);
			}
		}

		public class OptExportPerformanceMode : Options
		{
			private const int SCCOPT_EX_PERFORMANCEMODE = 137;
			internal OptExportPerformanceMode(System.Object objDefault)
				: base("ExportPerformanceMode", "Option to skip processing the style information when possible for better performance.", objDefault, OptionScopeValue.Global, typeof(ExportPerformanceModeValue), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Input to search export only; Normal, the default, is sent as 0.
				lnk.DASetOption(hdl, SCCOPT_EX_PERFORMANCEMODE, (int)optval);
			}
		}

		public class OptEnableAllSubObjects : Options
		{
			private const int SCCOPT_ENABLEALLSUBOBJECTS = 338785;
			internal OptEnableAllSubObjects(System.Object objDefault)
				: base("EnableAllSubObjects", "Option to enable Oracle's Internal Optimization", objDefault, OptionScopeValue.Input, typeof(bool), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The bool is translated into one of two integers, 0x20 or 0, instead of being
				// sent as a bool.
				lnk.DASetOption(hdl, SCCOPT_ENABLEALLSUBOBJECTS, ((bool)optval) ? (int)EnableSubObjectsValue.NormalSubObjects : (int)EnableSubObjectsValue.EnableAllSubObjects);
			}

			/// <summary>
			/// Private to this option. These two integers are the only values SetOption sends.
			/// </summary>
			private enum EnableSubObjectsValue
			{
				EnableAllSubObjects = 0,
				NormalSubObjects = 0x20
			}
		}

		public class OptXXFormatOptions : Options
		{
			private const int SCCOPT_CCFLEX_FORMATOPTIONS = 99;
			internal OptXXFormatOptions(System.Object objDefault)
				: base("XXFormatOptions", "Various Options to control XX output", objDefault, OptionScopeValue.Output, typeof(XXFormatOptionValues), OutsideInProducts.XMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The default, RemoveFontGroups, is sent as 0x800; adding ISODates to it would
				// send 0x900.
				lnk.DASetOption(hdl, SCCOPT_CCFLEX_FORMATOPTIONS, (int)optval);
			}
		}

		/// <summary>
		/// Built with SpecialOptionsValue.XMLReferenceOption; its SetOption below sends nothing.
		/// </summary>
		public class OptXMLDefinitionReference : Options
		{
			internal OptXMLDefinitionReference(System.Object objDefault)
				: base("XMLDefinitionReference", "This option determines whether Flexiondoc will reference a SearchML or PageML schema, DTD, or no reference when generating output.", objDefault, OptionScopeValue.Output, typeof(XMLReference), OutsideInProducts.SearchExport | OutsideInProducts.XMLExport, SpecialOptionsValue.XMLReferenceOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, Object optval)
			{
			}
		}

		public class OptNullReplacementCharacter : Options
		{
			private const int SCCOPT_XML_NULLREPLACECHAR = 102;
			internal OptNullReplacementCharacter(System.Object objDefault)
				: base("NullReplacementCharacter", "This option specifies the character that will be used to replace null characters if null path separators are being used.", objDefault, OptionScopeValue.Output, typeof(ushort), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, Object optval)
			{
				// Uses the same ushort-to-short narrowing as OptUnmappableCharacter; the default
				// 0x2F is sent as 47.
				lnk.DASetOption(hdl, SCCOPT_XML_NULLREPLACECHAR, (short)(ushort)optval);
			}
		}

		public class OptPageMLFlags : Options
		{
			private const int SCCOPT_XML_PAGEML_FLAGS = 64;
			internal OptPageMLFlags(System.Object objDefault)
				: base("PageMLFlags", "Various Options to control PageML output", objDefault, OptionScopeValue.Output, typeof(PageMLFlagValues), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sends the flags as one int; for example, IncludeText | NoXMLDeclaration is sent
				// as 9.
				lnk.DASetOption(hdl, SCCOPT_XML_PAGEML_FLAGS, (int)optval);
			}
		}

		public class OptPrinterName : Options
		{
			private const int SCCOPT_XML_PAGEML_PRINTERNAME = 74;
			internal OptPrinterName(System.Object objDefault)
				: base("PrinterName", "This option allows the developer to set a particular printer whose device context is used to render pages.", objDefault, OptionScopeValue.Input, typeof(string), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_XML_PAGEML_PRINTERNAME, (string)optval);
			}
		}

		public class OptIncludeCharacterAttributes : Options
		{
			private const int SCCOPT_XML_SEARCHML_CHAR_ATTRS = 75;
			internal OptIncludeCharacterAttributes(System.Object objDefault)
				: base("IncludeCharacterAttributes", "Character Attributes to track", objDefault, OptionScopeValue.Output, typeof(IncludeCharacterAttributeValues), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Sends the attribute mask as one int; for example, Bold | Italic is 131072 +
				// 262144 = 393216.
				lnk.DASetOption(hdl, SCCOPT_XML_SEARCHML_CHAR_ATTRS, (int)optval);
			}
		}

		public class OptSearchMLFlags : Options
		{
			private const int SCCOPT_XML_SEARCHML_FLAGS = 63;
			internal OptSearchMLFlags(System.Object objDefault)
				: base("SearchMLFlags", "Various Options to control SearchML output", objDefault, OptionScopeValue.Output, typeof(SearchMLFlagValues), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The default, GenerateText, is sent as 0x40.
				lnk.DASetOption(hdl, SCCOPT_XML_SEARCHML_FLAGS, (int)optval);
			}
		}

		public class OptIncludeSearchMLOffset : Options
		{
			private const int SCCOPT_XML_SEARCHML_OFFSET = 77;
			internal OptIncludeSearchMLOffset(System.Object objDefault)
				: base("IncludeSearchMLOffset", "Option to include offset information in SearchML", objDefault, OptionScopeValue.Input, typeof(bool), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_XML_SEARCHML_OFFSET, (bool)optval);
			}
		}

		public class OptSearchMLParaAttributes : Options
		{
			private const int SCCOPT_XML_SEARCHML_PARA_ATTRS = 76;
			internal OptSearchMLParaAttributes(System.Object objDefault)
				: base("SearchMLParaAttributes", "Various Options to control SearchML output related to paragraph attributes", objDefault, OptionScopeValue.Output, typeof(SearchMLParaAttributeValues), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// ParagraphSpacing | LeftIndent is sent as 0x10000 + 0x40000 = 0x50000.
				lnk.DASetOption(hdl, SCCOPT_XML_SEARCHML_PARA_ATTRS, (int)optval);
			}
		}

		public class OptUnmappedText : Options
		{
			private const int SCCOPT_XML_SEARCHML_UNMAPPEDTEXT = 109;
			internal OptUnmappedText(System.Object objDefault)
				: base("UnmappedText", "This option allows for the production of unmapped text (the original code points from the input document).", objDefault, OptionScopeValue.Output, typeof(UnmappedTextValue), OutsideInProducts.SearchExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// NoUnmappedText, the default, is sent as 0, and Both as 2.
				lnk.DASetOption(hdl, SCCOPT_XML_SEARCHML_UNMAPPEDTEXT, (int)optval);
			}
		}

		public class OptSuppressFontAttributes : Options
		{
			private const int SCCOPT_EX_FONTFLAGS = 60;
			internal OptSuppressFontAttributes(System.Object objDefault)
				: base("SuppressFontAttributes", "This option is used to turn off specified font-related markup in the output.", objDefault, OptionScopeValue.Output, typeof(SuppressFontAttributeValues), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// SuppressColor alone is sent as 2, and AllOff as 0.
				lnk.DASetOption(hdl, SCCOPT_EX_FONTFLAGS, (int)optval);
			}
		}

		public class OptGenerateBulletsAndNumbering : Options
		{
			private const int SCCOPT_EX_GENBULLETSANDNUMS = 41;
			internal OptGenerateBulletsAndNumbering(System.Object objDefault)
				: base("GenerateBulletsAndNumbering", "Option to generate list numbers and/or bullets as needed rather than using list markup tags.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_EX_GENBULLETSANDNUMS, (bool)optval);
			}
		}

		public class OptGridWrap : Options
		{
			internal OptGridWrap(System.Object objDefault)
				: base("GridWrap", "HX Grid wrap Handling", objDefault, OptionScopeValue.Output, typeof(GridWrapInfo), OutsideInProducts.HTMLExport, SpecialOptionsValue.GridWrapOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptGenerateJavascriptTabs : Options
		{
			private const int SCCOPT_EX_JAVASCRIPTTABS = 49;
			internal OptGenerateJavascriptTabs(System.Object objDefault)
				: base("GenerateJavascriptTabs", "Option to support tabs using JavaScript to calculate tab stops and position blocks of text accordingly", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_EX_JAVASCRIPTTABS, (bool)optval);
			}
		}

		public class OptPreventGraphicOverlap : Options
		{
			private const int SCCOPT_EX_PREVENTGRAPHICOVERLAP = 59;
			internal OptPreventGraphicOverlap(System.Object objDefault)
				: base("PreventGraphicOverlap", "Option to have text flowing around graphics.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_EX_PREVENTGRAPHICOVERLAP, (bool)optval);
			}
		}

		public class OptPageBreakLimit : Options
		{
			private const int SCCOPT_EX_PAGESIZE = 50;
			internal OptPageBreakLimit(System.Object objDefault)
				: base("PageBreakLimit", "This option sets a suggested page size for the output generated. PageSize is in characters", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.HTMLExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// A page size of 0u, the default, is sent as 0.
				lnk.DASetOption(hdl, SCCOPT_EX_PAGESIZE, (int)(uint)optval);
			}
		}

		public class OptWebViewStructure : Options
		{
			private const int SCCOPT_OUTPUT_STRUCTURE = 286144;
			internal OptWebViewStructure(System.Object objDefault)
				: base("WebViewStructure", "^COMM_OUTPUT_AJAX", objDefault, OptionScopeValue.Output, typeof(WebViewStructureValue), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Flat, the default, is sent as 0.
				lnk.DASetOption(hdl, SCCOPT_OUTPUT_STRUCTURE, (int)optval);
			}
		}

		public class OptURLPathResources : Options
		{
			private const int SCCOPT_URLPATH_RESOURCES = 286145;
			internal OptURLPathResources(System.Object objDefault)
				: base("URLPathResources", "option for specifying the base url for Web View scripts, css files and other resources that do not vary with the converted file.", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_URLPATH_RESOURCES, (string)optval);
			}
		}

		public class OptURLPathOutput : Options
		{
			private const int SCCOPT_URLPATH_OUTPUT = 286146;
			internal OptURLPathOutput(System.Object objDefault)
				: base("URLPathOutput", "option for specifying the base url for output files generated during the export process.", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_URLPATH_OUTPUT, (string)optval);
			}
		}

		public class OptExternalStylesheets : Options
		{
			private const int SCCOPT_EXTERNAL_STYLESHEET = 286154;
			internal OptExternalStylesheets(System.Object objDefault)
				: base("ExternalStylesheets", "option for specifying the url of a user supplied stylesheet to be included in the output html file.", objDefault, OptionScopeValue.Output, typeof(List<string>), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// A null list, which is the default, sends nothing.
				if (optval == null)
					return;
				// Each string is sent in its own DASetOption call under the same identifier, in
				// list order. An empty list sends nothing, and a null entry is passed through as a
				// null string. The cast throws InvalidCastException if the value is not a
				// List<string>.
				foreach (string i in (List<string>)optval)
				{
					lnk.DASetOption(hdl, SCCOPT_EXTERNAL_STYLESHEET, i);
				}
			}
		}

		public class OptPostLibraryScripts : Options
		{
			private const int SCCOPT_POST_LIBRARY_SCRIPT = 286147;
			internal OptPostLibraryScripts(System.Object objDefault)
				: base("PostLibraryScripts", "option specifying the relative url of the customer's initialization script.", objDefault, OptionScopeValue.Output, typeof(List<string>), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				if (optval == null)
					return;
				// Uses the same per-entry pattern as OptExternalStylesheets, one call per script
				// under the post-library identifier.
				foreach (string i in (List<string>)optval)
				{
					lnk.DASetOption(hdl, SCCOPT_POST_LIBRARY_SCRIPT, i);
				}
			}
		}

		public class OptPreLibraryScripts : Options
		{
			private const int SCCOPT_PRE_LIBRARY_SCRIPT = 286148;
			internal OptPreLibraryScripts(System.Object objDefault)
				: base("PreLibraryScripts", "option specifying the url of a script file to be referenced via a <script> tag in the output file.", objDefault, OptionScopeValue.Output, typeof(List<string>), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				if (optval == null)
					return;
				// As with the two list options above, a list of three URLs produces three
				// DASetOption calls with the same identifier.
				foreach (string i in (List<string>)optval)
				{
					lnk.DASetOption(hdl, SCCOPT_PRE_LIBRARY_SCRIPT, i);
				}
			}
		}

		public class OptOutputRawtext : Options
		{
			private const int SCCOPT_OUTPUT_RAWTEXT = 286149;
			internal OptOutputRawtext(System.Object objDefault)
				: base("OutputRawtext", "option to control whether raw text output is generated on the server side", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_OUTPUT_RAWTEXT, (bool)optval);
			}
		}

		public class OptFontBaseURL : Options
		{
			private const int SCCOPT_FONT_BASE_URL = 286151;
			internal OptFontBaseURL(System.Object objDefault)
				: base("FontBaseURL", "option to specify the base url used in the Web View output when referencing a exported font as a downloadable font.", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The base URL is forwarded as given, with null passed through.
				lnk.DASetOption(hdl, SCCOPT_FONT_BASE_URL, (string)optval);
			}
		}

		public class OptWebFontPermissions : Options
		{
			private const int SCCOPT_FONT_PERMISSIONS_MODE = 286150;
			internal OptWebFontPermissions(System.Object objDefault)
				: base("WebFontPermissions", "option that describes how fonts are embedded", objDefault, OptionScopeValue.Output, typeof(WebFontPermissionValues), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// DefaultPermissions is sent as 0x10000. A combination of requirements is sent as
				// the OR of their bits.
				lnk.DASetOption(hdl, SCCOPT_FONT_PERMISSIONS_MODE, (int)optval);
			}
		}

		public class OptFontReferenceMethod : Options
		{
			private const int SCCOPT_FONT_REFERENCE_METHOD = 286152;
			internal OptFontReferenceMethod(System.Object objDefault)
				: base("FontReferenceMethod", "option that controls the way fonts are presented (or not) in the HTML5 output.", objDefault, OptionScopeValue.Output, typeof(FontReferenceMethodValue), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// ReferenceByName, the default, is sent as 1.
				lnk.DASetOption(hdl, SCCOPT_FONT_REFERENCE_METHOD, (int)optval);
			}
		}

		public class OptEmailAttachmentHandling : Options
		{
			private const int SCCOPT_EMAIL_ATTACHMENT_HANDLING = 286153;
			internal OptEmailAttachmentHandling(System.Object objDefault)
				: base("EmailAttachmentHandling", "option that controls the way EMail Attachments are handled.", objDefault, OptionScopeValue.Output, typeof(EmailAttachmentHandlingValue), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// None, the default, is sent as 0.
				lnk.DASetOption(hdl, SCCOPT_EMAIL_ATTACHMENT_HANDLING, (int)optval);
			}
		}

		public class OptWebViewStylesheetName : Options
		{
			private const int SCCOPT_WV_STYLESHEET_NAME = 286157;
			internal OptWebViewStylesheetName(System.Object objDefault)
				: base("WebViewStylesheetName", "String option specifying the file name of the Web View stylesheet", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The default file name is forwarded unless another string is set.
				lnk.DASetOption(hdl, SCCOPT_WV_STYLESHEET_NAME, (string)optval);
			}
		}

		public class OptWebViewLibraryName : Options
		{
			private const int SCCOPT_WV_LIBRARY_NAME = 286158;
			internal OptWebViewLibraryName(System.Object objDefault)
				: base("WebViewLibraryName", "String option specifying the file name of the Web View Javascript library", objDefault, OptionScopeValue.Output, typeof(string), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_WV_LIBRARY_NAME, (string)optval);
			}
		}

		public class OptRawTextBufferSize : Options
		{
			private const int SCCOPT_EX_TEXTBUFFERSIZE = 37;
			internal OptRawTextBufferSize(System.Object objDefault)
				: base("RawTextBufferSize", "Raw text buffer size", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The default 0x10000u reaches DASetOption as 65536.
				lnk.DASetOption(hdl, SCCOPT_EX_TEXTBUFFERSIZE, (int)(uint)optval);
			}
		}

		public class OptVectorObjectLimit : Options
		{
			private const int SCCOPT_VECTOROBJECTLIMIT = 286167;
			internal OptVectorObjectLimit(System.Object objDefault)
				: base("VectorObjectLimit", "Limit of the number of SVG vector objects that will be generated in a drawing", objDefault, OptionScopeValue.Output, typeof(uint), OutsideInProducts.WebViewExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// The default 5000u reaches DASetOption as 5000.
				lnk.DASetOption(hdl, SCCOPT_VECTOROBJECTLIMIT, (int)(uint)optval);
			}
		}

		public class OptRedactionColor : Options
		{
			private const int SCCOPT_REDACTION_COLOR = 286159;
			internal OptRedactionColor(System.Object objDefault)
				: base("RedactionColor", "Redaction Rectangles Color", objDefault, OptionScopeValue.Output, typeof(ColorInfo), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// As with TransparencyColor, the ColorInfo is reduced to its OITOptionValue before
				// sending.
				lnk.DASetOption(hdl, SCCOPT_REDACTION_COLOR, ((ColorInfo)optval).OITOptionValue());
			}
		}

		public class OptRedactionLabelsVisible : Options
		{
			private const int SCCOPT_SHOW_REDACTION_LABELS = 286163;
			internal OptRedactionLabelsVisible(System.Object objDefault)
				: base("RedactionLabelsVisible", "option to render redaction labels in output", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				// Listed for image and PDF export; the default false is forwarded as false.
				lnk.DASetOption(hdl, SCCOPT_SHOW_REDACTION_LABELS, (bool)optval);
			}
		}

		public class OptRedactionLabelFont : Options
		{
			internal OptRedactionLabelFont(System.Object objDefault)
				: base("RedactionLabelFont", "Name and size of font to use for redaction labels", objDefault, OptionScopeValue.Output, typeof(FontInfo), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport, SpecialOptionsValue.RedactionLabelFontOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptRedactionsEnabled : Options
		{
			private const int SCCOPT_REDACTIONS_ENABLED = 286162;
			internal OptRedactionsEnabled(System.Object objDefault)
				: base("RedactionsEnabled", "option to inform the export to format the output to be redaction-capable.", objDefault, OptionScopeValue.Output, typeof(bool), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
				lnk.DASetOption(hdl, SCCOPT_REDACTIONS_ENABLED, (bool)optval);
			}
		}

		public class OptMarginTextFont : Options
		{
			internal OptMarginTextFont(System.Object objDefault)
				: base("MarginTextFont", "Name and size of font to use for endorsement text", objDefault, OptionScopeValue.Output, typeof(FontInfo), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport, SpecialOptionsValue.MargintextFontOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}

		public class OptMarginText : Options
		{
			internal OptMarginText(System.Object objDefault)
				: base("MarginText", "The Margin text to add", objDefault, OptionScopeValue.Output, typeof(MarginText), OutsideInProducts.ImageExport | OutsideInProducts.PDFExport, SpecialOptionsValue.MargintextOption)
			{
			}
			internal override void SetOption(IOILink lnk, IOIHandle hdl, System.Object optval)
			{
			}
		}
	}
}
