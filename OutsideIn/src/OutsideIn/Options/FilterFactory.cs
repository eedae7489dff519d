/*
 * Declares the contract for a store of conversion options, plus a flags enum that names the export
 * products. Nearly every option appears three times: a read/write property, a Set method that
 * takes the new value and returns an OptionsCache, and a Get method with no arguments that returns
 * the value. Beyond single options, the contract also accepts whole option sets as JSON text or as
 * a key-to-value dictionary, and reports them back as JSON. It also takes source and destination
 * files, formats, passwords and a callback for one conversion. The enum gives each export its own
 * bit, so several exports can be combined in one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using OutsideIn;
using OutsideIn.Common.Interface;
using OutsideIn.Options;

namespace OutsideIn.Options
{
    /// <summary>
    /// Members are grouped by #region, and each heading names the exports the options in it serve.
    /// ApplicationName, OIToggleProvider, EnableTestToggleQueries, LimitOutput,
    /// GenerateOutputHashMetric and ProcessMemoryLimit are the only options with no Set or Get
    /// method of their own.
    /// </summary>
    public interface OptionsCache
    {
#region Common Filter Options

        #region HTMLC, RTFC, RTFT, SEARCH ML, WebView, and XML Options

        /// <summary>
        /// The property, SetMaxLogLevel and GetMaxLogLevel form one option's triple, and the same
        /// pattern repeats below. Adding an option means declaring all three here and implementing
        /// all three in every class that implements this interface, or those classes stop
        /// compiling.
        /// </summary>
        Options.OILogLevel MaxLogLevel { get; set; }
        /// <summary>
        /// Returning OptionsCache rather than void lets a caller write
        /// SetMaxLogLevel(a).SetOutputCharacterSet(b) as one expression. New setters should keep
        /// that return type so existing chains still compile.
        /// </summary>
        OptionsCache SetMaxLogLevel(Options.OILogLevel MaxLogLevel);

        /// <summary>
        /// The getter returns exactly the type the setter accepts. A value read here can therefore
        /// be passed straight back to SetMaxLogLevel, for example to restore a level after changing
        /// it for a single conversion.
        /// </summary>
        Options.OILogLevel GetMaxLogLevel();

        /// <summary>
        /// Input and output character sets are two separate options with two distinct types.
        /// Setting one does not, by this contract, set the other.
        /// </summary>
        Options.DefaultInputCharacterSetValue DefaultInputCharacterSet { get; set; }

        OptionsCache SetDefaultInputCharacterSet(Options.DefaultInputCharacterSetValue DefaultInputCharacterSet);

        Options.DefaultInputCharacterSetValue GetDefaultInputCharacterSet();

        /// <summary>
        /// A ushort holds 0 to 65535, so any value wider than 16 bits has to be narrowed by the
        /// caller before it can be stored here.
        /// </summary>
        ushort UnmappableCharacter { get; set; }

        /// <summary>
        /// UInt16 and ushort are the same type, so the setter, property and getter agree. An int
        /// must be cast to reach them, and an unchecked cast of 65536 wraps to 0.
        /// </summary>
        OptionsCache SetUnmappableCharacter(UInt16 UnmappableCharacter);

        UInt16 GetUnmappableCharacter();

        Options.UnicodeByteOrderValue UnicodeByteOrder { get; set; }

        OptionsCache SetUnicodeByteOrder(Options.UnicodeByteOrderValue UnicodeByteOrder);

        Options.UnicodeByteOrderValue GetUnicodeByteOrder();

        Options.OutputCharacterSetValue OutputCharacterSet { get; set; }

        OptionsCache SetOutputCharacterSet(Options.OutputCharacterSetValue OutputCharacterSet);

        Options.OutputCharacterSetValue GetOutputCharacterSet();

        /// <summary>
        /// Boolean options such as this one carry only true or false. The signature has no unset
        /// state, so any default comes from whoever constructs the implementing object.
        /// </summary>
        bool OutputChangeTracking { get; set; }

        OptionsCache SetOutputChangeTracking(bool OutputChangeTracking);

        bool GetOutputChangeTracking();

        bool EnableSearchableImages { get; set; }

        OptionsCache SetEnableSearchableImages(bool EnableSearchableImages);

        bool GetEnableSearchableImages();

        bool CollapseWhiteSpace { get; set; }

        OptionsCache SetCollapseWhiteSpace(bool CollapseWhiteSpace);

        bool GetCollapseWhiteSpace();

        Options.ExtractEmbeddedFilesValue ExtractEmbeddedFiles { get; set; }

        OptionsCache SetExtractEmbeddedFiles(Options.ExtractEmbeddedFilesValue ExtractEmbeddedFiles);

        Options.ExtractEmbeddedFilesValue GetExtractEmbeddedFiles();

        Options.HTMLFlavorValue HTMLFlavor { get; set; }

        OptionsCache SetHTMLFlavor(Options.HTMLFlavorValue HTMLFlavor);

        Options.HTMLFlavorValue GetHTMLFlavor();

        bool HTMLOutputFormatting { get; set; }

        OptionsCache SetHTMLOutputFormatting(bool HTMLOutputFormatting);

        bool GetHTMLOutputFormatting();

        bool ShowHiddenText { get; set; }

        OptionsCache SetShowHiddenText(bool ShowHiddenText);

        bool GetShowHiddenText();

        bool SimpleStyleNames { get; set; }

        OptionsCache SetSimpleStyleNames(bool SimpleStyleNames);

        bool GetSimpleStyleNames();

        bool ShowHiddenSpreadSheetData { get; set; }

        OptionsCache SetShowHiddenSpreadSheetData(bool ShowHiddenSpreadSheetData);

        bool GetShowHiddenSpreadSheetData();

        /// <summary>
        /// Nothing in a string option's signature excludes null. An implementation or a consumer
        /// that reads this value has to decide what null means.
        /// </summary>
        string ProductString { get; set; }

        OptionsCache SetProductString(string ProductString);

        string GetProductString();

        string VersionString { get; set; }

        OptionsCache SetVersionString(string VersionString);

        string GetVersionString();

        /// <summary>
        /// The date and time placeholders are separate strings from DateFormat, whose type is
        /// ShortDateFormat. Changing the format does not, by this contract, change either
        /// placeholder.
        /// </summary>
        string DatePlaceholder { get; set; }

        OptionsCache SetDatePlaceholder(string DatePlaceholder);

        string GetDatePlaceholder();

        string TimePlaceholder { get; set; }

        OptionsCache SetTimePlaceholder(string TimePlaceholder);

        string GetTimePlaceholder();

        ShortDateFormat DateFormat { get; set; }

        OptionsCache SetDateFormat(ShortDateFormat DateFormat);

        ShortDateFormat GetDateFormat();

        Options.FallbackFormatValue FallbackFormat { get; set; }

        OptionsCache SetFallbackFormat(Options.FallbackFormatValue FallbackFormat);

        Options.FallbackFormatValue GetFallbackFormat();

        /// <summary>
        /// ExtractXMPMetadata and ParseXMPMetadata are independent booleans, so all four
        /// combinations can be set. No rule linking them is expressed here.
        /// </summary>
        bool ExtractXMPMetadata { get; set; }

        OptionsCache SetExtractXMPMetadata(bool ExtractXMPMetadata);

        bool GetExtractXMPMetadata();

        bool ParseXMPMetadata { get; set; }

        OptionsCache SetParseXMPMetadata(bool ParseXMPMetadata);

        bool GetParseXMPMetadata();

        bool PerformExtendedFI { get; set; }

        OptionsCache SetPerformExtendedFI(bool PerformExtendedFI);

        bool GetPerformExtendedFI();

        bool PerformCSVIdentfication { get; set; }

        OptionsCache SetPerformCSVIdentfication(bool PerformCSVIdentfication);

        bool GetPerformCSVIdentfication();

        /// <summary>
        /// This directory option is distinct from SetLotusNotesId in the IO Control region. That
        /// method takes its own string and has no matching property or getter.
        /// </summary>
        string LotusNotesDirectory { get; set; }

        OptionsCache SetLotusNotesDirectory(string LotusNotesDirectory);

        string GetLotusNotesDirectory();

        Options.PDFReorderBiDiValue PDFReorderBiDi { get; set; }

        OptionsCache SetPDFReorderBiDi(Options.PDFReorderBiDiValue PDFReorderBiDi);

        Options.PDFReorderBiDiValue GetPDFReorderBiDi();

        /// <summary>
        /// A float admits fractions, negatives, NaN and infinities. The type sets no range, so any
        /// limits have to be enforced where the value is used.
        /// </summary>
        float PDFWordSpacingFactor { get; set; }

        OptionsCache SetPDFWordSpacingFactor(float PDFWordSpacingFactor);

        float GetPDFWordSpacingFactor();

        /// <summary>
        /// UInt32 holds 0 to 4294967295. Zero is a legal value as far as the type goes, and
        /// negative limits cannot be expressed.
        /// </summary>
        UInt32 PDFInputMaxEmbeddedObjects { get; set; }

        OptionsCache SetPDFInputMaxEmbeddedObjects(UInt32 PDFInputMaxEmbeddedObjects);

        UInt32 GetPDFInputMaxEmbeddedObjects();

        UInt32 PDFInputMaxVectorPaths { get; set; }

        OptionsCache SetPDFInputMaxVectorPaths(UInt32 PDFInputMaxVectorPaths);

        UInt32 GetPDFInputMaxVectorPaths();

        /// <summary>
        /// Int32 is signed, so offsets on both sides of zero can be stored, from -2147483648 to
        /// 2147483647. The unit is not stated in this declaration.
        /// </summary>
        Int32 TimeZoneOffset { get; set; }

        OptionsCache SetTimeZoneOffset(Int32 TimeZoneOffset);

        Int32 GetTimeZoneOffset();

        /// <summary>
        /// TimeZoneId and TimeZoneOffset can both be set at once. This contract does not say which
        /// one takes precedence when they disagree.
        /// </summary>
        string TimeZoneId { get; set; }

        OptionsCache SetTimeZoneId(string TimeZoneId);

        string GetTimeZoneId();
        
        bool ISODateTimes { get; set; }

        OptionsCache SetISODateTimes(bool ISODateTimes);
        
        bool GetISODateTimes();

        bool StrictFile { get; set; }

        OptionsCache SetStrictFile(bool StrictFile);

        bool GetStrictFile();

        /// <summary>
        /// IgnorePassword is a plain flag, whereas the candidate passwords themselves are supplied
        /// as a list through SetPasswordsList in the IO Control region.
        /// </summary>
        bool IgnorePassword { get; set; }

        OptionsCache SetIgnorePassword(bool IgnorePassword);

        bool GetIgnorePassword();

        // This is FastPath BiDi code only
        Options.BiDiReorderMethodValue BiDiReorderMethod { get; set; }

        OptionsCache SetBiDiReorderMethod(Options.BiDiReorderMethodValue BiDiReorderMethod);

        Options.BiDiReorderMethodValue GetBiDiReorderMethod();

        // Controls processing of conditional comments for HTML/XML
        Options.IECondCommentFlagValues IECondCommentMode { get; set; }

        OptionsCache SetIECondCommentMode(Options.IECondCommentFlagValues IECondCommentMode);

        Options.IECondCommentFlagValues GetIECondCommentMode();

        bool ShowArchiveFullPath { get; set; }

        OptionsCache SetShowArchiveFullPath(bool ShowArchiveFullPath);

        bool GetShowArchiveFullPath();

        bool GenerateExcelRevisions { get; set; }

        OptionsCache SetGenerateExcelRevisions(bool GenerateExcelRevisions);

        bool GetGenerateExcelRevisions();

        Options.ProcessOLEEmbeddingModeValue ProcessOLEEmbeddingMode { get; set; }

        OptionsCache SetProcessOLEEmbeddingMode(Options.ProcessOLEEmbeddingModeValue ProcessOLEEmbeddingMode);

        Options.ProcessOLEEmbeddingModeValue GetProcessOLEEmbeddingMode();

        bool DropPDFHyphens { get; set; }

        OptionsCache SetDropPDFHyphens(bool DropPDFHyphens);

        bool GetDropPDFHyphens();

        bool TreatHtmlDisplayNoneAsVisible { get; set; }

        OptionsCache SetTreatHtmlDisplayNoneAsVisible(bool TreatHtmlDisplayNoneAsVisible);

        bool GetTreatHtmlDisplayNoneAsVisible();

        #endregion  // HTMLC and XML Options


        #region IMAGEC, TIFFC, JPEGC, and IOCALLC Common Options

        /// <summary>
        /// ZLIB compression and interlaced GIF output sit in a region shared with IOCALLC, unlike
        /// the image-sizing options that follow.
        /// </summary>
        bool ApplyZLIBCompression { get; set; }

        OptionsCache SetApplyZLIBCompression(bool ApplyZLIBCompression);

        bool GetApplyZLIBCompression();

        bool InterlacedGIFs { get; set; }

        OptionsCache SetInterlacedGIFs(bool InterlacedGIFs);

        bool GetInterlacedGIFs();

        #endregion // IMAGEC, TIFFC, JPEGC,and IOCALLC Common Options


        #region IMAGEC, TIFFC, JPEGC Common Options
        // Output Image Options

        bool CropToContent { get; set; }

        /// <summary>
        /// CropToContent is the first of the output-image options in this region. Each one below is
        /// a separate value with no dependency on the others declared in the interface.
        /// </summary>
        OptionsCache SetCropToContent(bool CropToContent);

        bool GetCropToContent();

        /// <summary>
        /// GraphicHeight and GraphicHeightLimit are two separate UInt32 values. The interface does
        /// not require the height to be at or below the limit; the width pair further down is
        /// declared the same way.
        /// </summary>
        UInt32 GraphicHeight { get; set; }

        OptionsCache SetGraphicHeight(UInt32 GraphicHeight);

        UInt32 GetGraphicHeight();

        UInt32 GraphicHeightLimit { get; set; }

        OptionsCache SetGraphicHeightLimit(UInt32 GraphicHeightLimit);

        UInt32 GetGraphicHeightLimit();

        /// <summary>
        /// GraphicOutputDPI, GraphicXDPI and GraphicYDPI are three independent values. This
        /// contract does not define how a single DPI and a per-axis pair are reconciled.
        /// </summary>
        UInt32 GraphicOutputDPI { get; set; }

        OptionsCache SetGraphicOutputDPI(UInt32 GraphicOutputDPI);

        UInt32 GetGraphicOutputDPI();

        UInt32 GraphicXDPI { get; set; }

        OptionsCache SetGraphicXDPI(UInt32 GraphicXDPI);

        UInt32 GetGraphicXDPI();

        UInt32 GraphicYDPI { get; set; }

        OptionsCache SetGraphicYDPI(UInt32 GraphicYDPI);

        UInt32 GetGraphicYDPI();

        /// <summary>
        /// The size limit is a UInt32 like the width and height values, so a single value can be at
        /// most 4294967295.
        /// </summary>
        UInt32 GraphicSizeLimit { get; set; }

        OptionsCache SetGraphicSizeLimit(UInt32 GraphicSizeLimit);

        UInt32 GetGraphicSizeLimit();

        ColorInfo TransparencyColor { get; set; }

        OptionsCache SetTransparencyColor(ColorInfo TransparencyColor);

        ColorInfo GetTransparencyColor();

        UInt32 GraphicWidth { get; set; }

        OptionsCache SetGraphicWidth(UInt32 GraphicWidth);

        UInt32 GetGraphicWidth();

        UInt32 GraphicWidthLimit { get; set; }

        OptionsCache SetGraphicWidthLimit(UInt32 GraphicWidthLimit);

        UInt32 GetGraphicWidthLimit();

        bool GraphicRenderAsPage { get; set; }

        OptionsCache SetGraphicRenderAsPage(bool GraphicRenderAsPage);

        bool GetGraphicRenderAsPage();

        Options.GraphicSizeMethodValue GraphicSizeMethod { get; set; }

        OptionsCache SetGraphicSizeMethod(Options.GraphicSizeMethodValue GraphicSizeMethod);

        Options.GraphicSizeMethodValue GetGraphicSizeMethod();

        /// <summary>
        /// The TIFF color space, compression, multi-page flag, byte order and fill order are five
        /// independent options. The types of the enum-valued ones are declared in Options.
        /// </summary>
        Options.TIFFColorSpaceValue TIFFColorSpace { get; set; }

        OptionsCache SetTIFFColorSpace(Options.TIFFColorSpaceValue TIFFColorSpace);

        Options.TIFFColorSpaceValue GetTIFFColorSpace();

        Options.TIFFCompressionValue TIFFCompression { get; set; }

        OptionsCache SetTIFFCompression(Options.TIFFCompressionValue TIFFCompression);

        Options.TIFFCompressionValue GetTIFFCompression();

        bool TIFFMultiPage { get; set; }

        OptionsCache SetTIFFMultiPage(bool TIFFMultiPage);

        bool GetTIFFMultiPage();

        Options.TIFFByteOrderValue TIFFByteOrder { get; set; }

        OptionsCache SetTIFFByteOrder(Options.TIFFByteOrderValue TIFFByteOrder);

        Options.TIFFByteOrderValue GetTIFFByteOrder();

        Options.TIFFFillOrderValue TIFFFillOrder { get; set; }

        OptionsCache SetTIFFFillOrder(Options.TIFFFillOrderValue TIFFFillOrder);

        Options.TIFFFillOrderValue GetTIFFFillOrder();

        /// <summary>
        /// JPEGQuality is a UInt32, so the type alone accepts values far beyond any percentage
        /// scale. A range check, if one is needed, must happen in the implementation.
        /// </summary>
        UInt32 JPEGQuality { get; set; }

        OptionsCache SetJPEGQuality(UInt32 JPEGQuality);

        UInt32 GetJPEGQuality();

        bool QuickThumbnail { get; set; }

        OptionsCache SetQuickThumbnail(bool QuickThumbnail);

        bool GetQuickThumbnail();

        bool ImagePassthrough { get; set; }

        OptionsCache SetImagePassthrough(bool ImagePassthrough);

        bool GetImagePassthrough();

        #endregion  // IMAGEC, TIFFC, and JPEGC Common Options



        #region IMAGEC, TIFFC, JPEGC, PDFC, XLSC, EMAILC3

        // Graphic Handling
        bool AcceptAlternateGraphics { get; set; }

        /// <summary>
        /// AcceptAlternateGraphics, OutputGraphicType and DetectGrayScaleAsColor are grouped for
        /// image, PDF, spreadsheet and email exports, broader than the image-only region above.
        /// </summary>
        OptionsCache SetAcceptAlternateGraphics(bool AcceptAlternateGraphics);

        bool GetAcceptAlternateGraphics();

        Options.OutputGraphicTypeValue OutputGraphicType { get; set; }

        OptionsCache SetOutputGraphicType(Options.OutputGraphicTypeValue OutputGraphicType);

        Options.OutputGraphicTypeValue GetOutputGraphicType();

        bool DetectGrayScaleAsColor { get; set; }

        OptionsCache SetDetectGrayScaleAsColor(bool DetectGrayScaleAsColor);

        bool GetDetectGrayScaleAsColor();

        #endregion // IMAGEC, TIFFC, JPEGC, PDFC, XLSC, EMAILC



        #region ALL EXPORTS

        // How Parts are handled in the table export
        Options.PageFitModeValue PageFitMode { get; set; }

        /// <summary>
        /// The page-fit mode, gridlines flag and headings flag are listed under all exports, so
        /// every exporter reading options may consult them.
        /// </summary>
        OptionsCache SetPageFitMode(Options.PageFitModeValue PageFitMode);

        Options.PageFitModeValue GetPageFitMode();

        // Render gridlines around cells
        bool RenderGridlines { get; set; }

        OptionsCache SetRenderGridlines(bool RenderGridlines);

        bool GetRenderGridlines();

        // Render column/row headings
        bool RenderHeadings { get; set; }

        OptionsCache SetRenderHeadings(bool RenderHeadings);

        bool GetRenderHeadings();
        #endregion // ALL EXPORTS

        #region PDFC, XLSC

        // Maximum  page height to use for the grid
        uint GridMaxPageHeight { get; set; }

        /// <summary>
        /// The grid's maximum page height and maximum page width are uint values. Zero is
        /// representable, and the type gives no unit.
        /// </summary>
        OptionsCache SetGridMaxPageHeight(uint GridMaxPageHeight);

        uint GetGridMaxPageHeight();

        // Maximum  page width to use for the grid
        uint GridMaxPageWidth { get; set; }

        OptionsCache SetGridMaxPageWidth(uint GridMaxPageWidth);

        uint GetGridMaxPageWidth();

        // Direction of page height breaks

        Options.PageDirectionValue PageDirection { get; set; }

        OptionsCache SetPageDirection(Options.PageDirectionValue PageDirection);

        Options.PageDirectionValue GetPageDirection();

        // Percent for scale to fit
        uint PageScalePercent
        {
            get;
            set;
        }

        /// <summary>
        /// As a uint, PageScalePercent cannot be negative but can exceed 100. For example, 150 is a
        /// legal value of the type.
        /// </summary>
        OptionsCache SetPageScalePercent(uint PageScalePercent);

        uint GetPageScalePercent();

        uint FitHeightToPages { get; set; }

        /// <summary>
        /// FitHeightToPages and FitWidthToPages are separate counts. Setting one does not change
        /// the other through this interface.
        /// </summary>
        OptionsCache SetFitHeightToPages(uint FitHeightToPages);

        uint GetFitHeightToPages();

        uint FitWidthToPages { get; set; }

        OptionsCache SetFitWidthToPages(uint FitWidthToPages);

        uint GetFitWidthToPages();

        bool ShowHiddenCells { get; set; }

        OptionsCache SetShowHiddenCells(bool ShowHiddenCells);

        bool GetShowHiddenCells();

        bool ShowColumnHeadings { get; set; }

        OptionsCache SetShowColumnHeadings(bool ShowColumnHeadings);

        bool GetShowColumnHeadings();

        /// <summary>
        /// BorderMode and SuppressEmptyCells close the grid options for PDF and spreadsheet
        /// exports.
        /// </summary>
        Options.BorderModeValue BorderMode { get; set; }

        OptionsCache SetBorderMode(Options.BorderModeValue BorderMode);

        Options.BorderModeValue GetBorderMode();

        bool SuppressEmptyCells { get; set; }

        OptionsCache SetSuppressEmptyCells(bool SuppressEmptyCells);

        bool GetSuppressEmptyCells();
        #endregion // PDFC, RTFT, XLSC

        #region EMAILC, RTFC, RTFT, PPTC , XLSC

        //How RSMF is transformed to output
        bool IncludeRSMFSummary { get; set; }

        /// <summary>
        /// The RSMF summary flag and the participant-details flag are independent booleans that
        /// serve the email, RTF, presentation and spreadsheet exports.
        /// </summary>
        OptionsCache SetIncludeRSMFSummary(bool IncludeRSMFSummary);

        bool GetIncludeRSMFSummary();

        bool IncludeParticipantDetails { get; set; }

        OptionsCache SetIncludeParticipantDetails(bool IncludeParticipantDetails);

        bool GetIncludeParticipantDetails();

        #endregion // EMAILC, PPTC
        #region EMAILC, RTFT, HTMLC, XMLC, XLSC, PDFC, TXTC, PPTC
        // Define some internal Page settings to use as defaults

        PageInfo DefaultPageSize
        {
            get;
            set;
        } 

        /// <summary>
        /// The default page size, default margins and UseDocumentPageSettings are three separate
        /// options. How the flag chooses between document settings and these defaults is left to
        /// the implementation.
        /// </summary>
        OptionsCache SetDefaultPageSize(PageInfo DefaultPageSize);

        PageInfo GetDefaultPageSize();

        Margins DefaultPageMargins
        {
            get;
            set;
        }

        OptionsCache SetDefaultPageMargins(Margins DefaultPageMargins);

        Margins GetDefaultPageMargins();

        bool UseDocumentPageSettings { get; set; }

        OptionsCache SetUseDocumentPageSettings(bool UseDocumentPageSettings);

        bool GetUseDocumentPageSettings();



        /// <summary>
        /// The property shares its name with its type PageRange, which C# allows. Inside an
        /// implementing class the compiler resolves PageRange to the member or the type from
        /// context.
        /// </summary>
        PageRange PageRange { get; set; }

        OptionsCache SetPageRange(PageRange PageRange);

        PageRange GetPageRange();

        bool LinearizePDFOutput { get; set; }

        OptionsCache SetLinearizePDFOutput(bool LinearizePDFOutput);

        bool GetLinearizePDFOutput();

        /// <summary>
        /// EmailHeaders is typed MailHeaders, a type defined outside this interface.
        /// </summary>
        MailHeaders EmailHeaders { get; set; }

        OptionsCache SetEmailHeaders(MailHeaders EmailHeaders);

        MailHeaders GetEmailHeaders();
        #endregion //EMAILC, RTFT, HTMLC, XMLC, XLSC

        #region EMAILC and PDFC
        /// <summary>
        /// AppendEmailAttachments is a boolean distinct from EmailAttachmentHandling in the WebView
        /// region. The two can be set independently.
        /// </summary>
        bool AppendEmailAttachments { get; set; }

        OptionsCache SetAppendEmailAttachments(bool AppendEmailAttachments);

        bool GetAppendEmailAttachments();
        #endregion // EMAILC and PDFC

        #region PPTC, SEARCH ML, WebView, and XML
        // Includes presentation properties in the export that OutsideIn cannot
        // currently output, for example the Bold, Italic, and Underline attributes.
        Options.ExportPresentationInformationValue ExportPresentationInformation { get; set; }

        OptionsCache SetExportPresentationInformation(Options.ExportPresentationInformationValue ExportPresentationInformation);

        Options.ExportPresentationInformationValue GetExportPresentationInformation();
        #endregion // PPTC, XLSC, SEARCH ML, WebView, and XML

        #region PPTC and XLSC
        // Document Intelligence
        Options.DocumentIntelligenceFlagValues DocumentIntelligenceFlags { get; set; }

        /// <summary>
        /// DocumentIntelligenceFlags and StrokeOutText apply to the presentation and spreadsheet
        /// exports.
        /// </summary>
        OptionsCache SetDocumentIntelligenceFlags(Options.DocumentIntelligenceFlagValues DocumentIntelligenceFlags);

        Options.DocumentIntelligenceFlagValues GetDocumentIntelligenceFlags();

        bool StrokeOutText { get; set; }

        OptionsCache SetStrokeOutText(bool StrokeOutText);

        bool GetStrokeOutText();
        #endregion // PPTC and XLSC
        #region RTFC, EMAILC, PDFC, XLSC, PPTC

        // Font Embedding
        bool RenderEmbeddedFonts { get; set; }

        /// <summary>
        /// RenderEmbeddedFonts is a boolean, while EmbedFonts below has its own value type. They
        /// are separate options and can be set differently.
        /// </summary>
        OptionsCache SetRenderEmbeddedFonts(bool RenderEmbeddedFonts);

        bool GetRenderEmbeddedFonts();

        #endregion // RTFC, EMAILC, PDFC, XLSC, PPTC


        #region RTFC, PDFC, WEBVIEW, TXTC, SEARCH, EMAIL

        // To use in place of the native default, Japanese, font
        FontInfo DefaultRenderFont
        {
            get;
            set;
        } 

        /// <summary>
        /// DefaultRenderFont, RedactionLabelFont and MarginTextFont all use FontInfo, so one
        /// FontInfo value can be assigned to any of them.
        /// </summary>
        OptionsCache SetDefaultRenderFont(FontInfo DefaultRenderFont);

        FontInfo GetDefaultRenderFont();

        // Replaces a font name specified in the source with the named alias font
        FontAliases FontAliasList
        {
            get;
            set;
        } 

        /// <summary>
        /// FontAliasList carries the substitution list as a single FontAliases value, replaced as a
        /// whole through the setter.
        /// </summary>
        OptionsCache SetFontAliasList(FontAliases FontAliasList);

        FontAliases GetFontAliasList();

        // embed source fonts
        Options.EmbedFontsValue EmbedFonts
        {
            get;
            set;
        }

        OptionsCache SetEmbedFonts(Options.EmbedFontsValue EmbedFonts);

        Options.EmbedFontsValue GetEmbedFonts();
        /// <summary>
        /// FontDirectories is a mutable List. A caller should not assume that editing a list after
        /// passing it, or editing the list returned by the getter, leaves the stored option as it
        /// was.
        /// </summary>
        List<DirectoryInfo> FontDirectories
        {
            get;
            set;
        }

        OptionsCache SetFontDirectories(List<DirectoryInfo> FontDirectories);

        List<DirectoryInfo> GetFontDirectories();

        FontList FontFilter
        {
            get;
            set;
        }

        /// <summary>
        /// FontFilter is a FontList, typed separately from the alias list and the directory list.
        /// </summary>
        OptionsCache SetFontFilter(FontList FontFilter);

        FontList GetFontFilter();

        string CJKUnifiedPreference
        {
            get;
            set;
        }

        /// <summary>
        /// CJKUnifiedPreference is free-form text, and the signature does not restrict which
        /// strings it accepts.
        /// </summary>
        OptionsCache SetCJKUnifiedPreference(string CJKUnifiedPreference);

        string GetCJKUnifiedPreference();

        // Watermark Support
        Watermark Watermark
        {
            get;
            set;
        } 

        /// <summary>
        /// Like PageRange, the Watermark property is named after its own type, and SetWatermark and
        /// GetWatermark follow the usual triple.
        /// </summary>
        OptionsCache SetWatermark(Watermark Watermark);

        Watermark GetWatermark();

        #endregion // RTFC, PDFC, WEBVIEW, TXTC, SEARCH, EMAIL

        #region FILTERS 

        // For internal use only
        string ApplicationName
        {
            // ApplicationName has no Set or Get method, so the property setter is its only setter
            // in this interface.
            get;
            set;
        }

        // The app provides tempDir and calls the lib to startUp
        string TempDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// The directory is passed as a string path. The type does not guarantee that it exists or
        /// is writable when the setter is called.
        /// </summary>
        OptionsCache SetTempDirectory(string TempDirectory);

        string GetTempDirectory();

        Options.DocumentMemoryModeValue DocumentMemoryMode
        {
            get;
            set;
        }

        /// <summary>
        /// Memory mode and export performance mode are separate options. Each is typed by its own
        /// Options value type.
        /// </summary>
        OptionsCache SetDocumentMemoryMode(Options.DocumentMemoryModeValue DocumentMemoryMode);

        Options.DocumentMemoryModeValue GetDocumentMemoryMode();

        // Optimization settings
        Options.ExportPerformanceModeValue ExportPerformanceMode
        {
            get;
            set;
        }

        OptionsCache SetExportPerformanceMode(Options.ExportPerformanceModeValue ExportPerformanceMode);

        Options.ExportPerformanceModeValue GetExportPerformanceMode();

        bool EnableAllSubObjects { get; set; }

        /// <summary>
        /// EnableAllSubObjects is a single boolean switch with the usual Set and Get pair.
        /// </summary>
        OptionsCache SetEnableAllSubObjects(bool EnableAllSubObjects);

        bool GetEnableAllSubObjects();

        // Correct some error cases
        Options.XXFormatOptionValues XXFormatOptions
        {
            get;
            set;
        }

        /// <summary>
        /// XXFormatOptions follows the usual triple, with its value type declared in Options.
        /// </summary>
        OptionsCache SetXXFormatOptions(Options.XXFormatOptionValues XXFormatOptions);

        Options.XXFormatOptionValues GetXXFormatOptions();

        // XMLDefinitionReference
        // For optional classification XML data
        XMLReference XMLDefinitionReference
        {
            get;
            set;
        }

        /// <summary>
        /// XMLDefinitionReference is optional according to its existing comment. Its type,
        /// XMLReference, is a reference type, so the property can hold null.
        /// </summary>
        OptionsCache SetXMLDefinitionReference(XMLReference XMLDefinitionReference);

        XMLReference GetXMLDefinitionReference();

        // Support for NULL in WordPerfect documents
        ushort NullReplacementCharacter
        {
            get;
            set;
        }

        /// <summary>
        /// This is another 16-bit option, like UnmappableCharacter, and holds values from 0 to
        /// 65535.
        /// </summary>
        OptionsCache SetNullReplacementCharacter(ushort NullReplacementCharacter);

        ushort GetNullReplacementCharacter();

        // Other knobs to tweak internally, mixed tags
        Options.PageMLFlagValues PageMLFlags
        {
            get;
            set;
        }

        /// <summary>
        /// PageMLFlags follows the usual triple, with its value type declared in Options.
        /// </summary>
        OptionsCache SetPageMLFlags(Options.PageMLFlagValues PageMLFlags);

        Options.PageMLFlagValues GetPageMLFlags();

        // Set name of intended printer so specified optimizations can be applied
        string PrinterName
        {
            get;
            set;
        }

        /// <summary>
        /// PrinterName is a string and has no restriction beyond that in this declaration.
        /// </summary>
        OptionsCache SetPrinterName(string PrinterName);

        string GetPrinterName();

        // Controls extraction of character info for text
        Options.IncludeCharacterAttributeValues IncludeCharacterAttributes
        {
            get;
            set;
        }

        /// <summary>
        /// IncludeCharacterAttributes, SearchMLFlags, IncludeSearchMLOffset and
        /// SearchMLParaAttributes are four independent options. Setting one leaves the others
        /// unchanged as far as this interface states.
        /// </summary>
        OptionsCache SetIncludeCharacterAttributes(Options.IncludeCharacterAttributeValues IncludeCharacterAttributes);

        Options.IncludeCharacterAttributeValues GetIncludeCharacterAttributes();

        Options.SearchMLFlagValues SearchMLFlags
        {
            get;
            set;
        }

        OptionsCache SetSearchMLFlags(Options.SearchMLFlagValues SearchMLFlags);

        Options.SearchMLFlagValues GetSearchMLFlags();
        bool IncludeSearchMLOffset
        {
            get;
            set;
        }

        OptionsCache SetIncludeSearchMLOffset(bool IncludeSearchMLOffset);

        bool GetIncludeSearchMLOffset();

        Options.SearchMLParaAttributeValues SearchMLParaAttributes
        {
            get;
            set;
        }

        OptionsCache SetSearchMLParaAttributes(Options.SearchMLParaAttributeValues SearchMLParaAttributes);

        Options.SearchMLParaAttributeValues GetSearchMLParaAttributes();

        Options.UnmappedTextValue UnmappedText
        {
            get;
            set;
        }

        /// <summary>
        /// UnmappedText follows the usual triple, with its value type declared in Options.
        /// </summary>
        OptionsCache SetUnmappedText(Options.UnmappedTextValue UnmappedText);

        Options.UnmappedTextValue GetUnmappedText();

        // Suppress font attributes

        Options.SuppressFontAttributeValues SuppressFontAttributes
        {
            get;
            set;
        }

        /// <summary>
        /// SuppressFontAttributes follows the usual triple, with its value type declared in
        /// Options.
        /// </summary>
        OptionsCache SetSuppressFontAttributes(Options.SuppressFontAttributeValues SuppressFontAttributes);

        Options.SuppressFontAttributeValues GetSuppressFontAttributes();

        bool GenerateBulletsAndNumbering
        {
            get;
            set;
        }

        /// <summary>
        /// GenerateBulletsAndNumbering is a plain boolean with Set and Get methods.
        /// </summary>
        OptionsCache SetGenerateBulletsAndNumbering(bool GenerateBulletsAndNumbering);

        bool GetGenerateBulletsAndNumbering();
        GridWrapInfo GridWrap
        {
            get;
            set;
        }

        /// <summary>
        /// GridWrap is a single GridWrapInfo value, replaced as a whole through the setter.
        /// </summary>
        OptionsCache SetGridWrap(GridWrapInfo GridWrap);

        GridWrapInfo GetGridWrap();

        bool GenerateJavascriptTabs
        {
            get;
            set;
        }

        /// <summary>
        /// GenerateJavascriptTabs and PreventGraphicOverlap are independent booleans.
        /// </summary>
        OptionsCache SetGenerateJavascriptTabs(bool GenerateJavascriptTabs);

        bool GetGenerateJavascriptTabs();

        bool PreventGraphicOverlap
        {
            get;
            set;
        }

        OptionsCache SetPreventGraphicOverlap(bool PreventGraphicOverlap);

        bool GetPreventGraphicOverlap();

        uint PageBreakLimit
        {
            get;
            set;
        }

        /// <summary>
        /// PageBreakLimit is a uint, so 0 is representable and negative values are not.
        /// </summary>
        OptionsCache SetPageBreakLimit(uint PageBreakLimit);

        uint GetPageBreakLimit();
        #endregion // FILTERS and EMAIL


        #region WEBVIEW and EMAIL

        // Controls the generated WebView structure
        Options.WebViewStructureValue WebViewStructure
        {
            get;
            set;
        }

        /// <summary>
        /// WebViewStructure follows the usual triple, with its value type declared in Options.
        /// </summary>
        OptionsCache SetWebViewStructure(Options.WebViewStructureValue WebViewStructure);

        Options.WebViewStructureValue GetWebViewStructure();

        // A URL path common to all resources returned in a WebView export (including the progressive data).
        string URLPathResources
        {
            get;
            set;
        }

        /// <summary>
        /// URLPathResources and URLPathOutput are two separate strings. The type does not check
        /// that either is a well-formed URL.
        /// </summary>
        OptionsCache SetURLPathResources(string URLPathResources);

        string GetURLPathResources();

        // A URL path common to all linked resources returned in a WebView export.
        string URLPathOutput
        {
            get;
            set;
        }

        OptionsCache SetURLPathOutput(string URLPathOutput);

        string GetURLPathOutput();

        // Include links to one or more stylesheet resources specified by the URL or file name of the resource
        List<string> ExternalStylesheets
        {
            get;
            set;
        }

        /// <summary>
        /// The external stylesheets, post-library scripts and pre-library scripts are each a List
        /// of strings. The same mutability caution as FontDirectories applies to all three.
        /// </summary>
        OptionsCache SetExternalStylesheets(List<string> ExternalStylesheets);

        List<string> GetExternalStylesheets();

        // post library script vector
        List<string> PostLibraryScripts
        {
            get;
            set;
        }

        OptionsCache SetPostLibraryScripts(List<string> PostLibraryScripts);

        List<string> GetPostLibraryScripts();

        // pre library script vector
        List<string> PreLibraryScripts
        {
            get;
            set;
        }

        OptionsCache SetPreLibraryScripts(List<string> PreLibraryScripts);

        List<string> GetPreLibraryScripts();

        bool OutputRawtext { get; set; }

        /// <summary>
        /// OutputRawtext is one of the boolean options in the WebView and email region.
        /// </summary>
        OptionsCache SetOutputRawtext(bool OutputRawtext);

        bool GetOutputRawtext();
        // Base path of fonts in font-face declarations
        string FontBaseURL
        {
            get;
            set;
        }

        /// <summary>
        /// FontBaseURL is a plain string. The type does not check that it is a URL.
        /// </summary>
        OptionsCache SetFontBaseURL(string FontBaseURL);

        string GetFontBaseURL();

        Options.WebFontPermissionValues WebFontPermissions
        {
            get;
            set;
        }

        /// <summary>
        /// WebFontPermissions and FontReferenceMethod each follow the usual triple.
        /// </summary>
        OptionsCache SetWebFontPermissions(Options.WebFontPermissionValues WebFontPermissions);

        Options.WebFontPermissionValues GetWebFontPermissions();

        Options.FontReferenceMethodValue FontReferenceMethod
        {
            get;
            set;
        }

        OptionsCache SetFontReferenceMethod(Options.FontReferenceMethodValue FontReferenceMethod);

        Options.FontReferenceMethodValue GetFontReferenceMethod();

        // How attachments are handled in email exports
        Options.EmailAttachmentHandlingValue EmailAttachmentHandling
        {
            get;
            set;
        }

        /// <summary>
        /// EmailAttachmentHandling has its own value type, separate from the AppendEmailAttachments
        /// boolean.
        /// </summary>
        OptionsCache SetEmailAttachmentHandling(Options.EmailAttachmentHandlingValue EmailAttachmentHandling);

        Options.EmailAttachmentHandlingValue GetEmailAttachmentHandling();

        // filename for default stylesheet
        string WebViewStylesheetName
        {
            get;
            set;
        }

        /// <summary>
        /// The default stylesheet name and the default library name are independent strings.
        /// </summary>
        OptionsCache SetWebViewStylesheetName(string WebViewStylesheetName);

        string GetWebViewStylesheetName();

        // filename for default library
        string WebViewLibraryName
        {
            get;
            set;
        }

        OptionsCache SetWebViewLibraryName(string WebViewLibraryName);

        string GetWebViewLibraryName();
        #endregion // WEBVIEW and EMAIL

        #region WEBVIEW
        // size of initial raw text output file
        uint RawTextBufferSize
        {
            get;
            set;
        }

        /// <summary>
        /// RawTextBufferSize is a uint, so it holds sizes up to 4294967295. The unit is not stated.
        /// </summary>
        OptionsCache SetRawTextBufferSize(uint RawTextBufferSize);

        uint GetRawTextBufferSize();

        uint VectorObjectLimit
        {
            get;
            set;
        }

        /// <summary>
        /// VectorObjectLimit is a uint, so 0 is a legal value of the type.
        /// </summary>
        OptionsCache SetVectorObjectLimit(uint VectorObjectLimit);

        uint GetVectorObjectLimit();
        #endregion // WEBVIEW
        #region PDF

        // Redactions
        ColorInfo RedactionColor
        {
            get;
            set;
        }

        /// <summary>
        /// RedactionColor uses ColorInfo, the same type as TransparencyColor, so one ColorInfo
        /// value fits either option.
        /// </summary>
        OptionsCache SetRedactionColor(ColorInfo RedactionColor);

        ColorInfo GetRedactionColor();

        bool RedactionLabelsVisible
        {
            get;
            set;
        }

        /// <summary>
        /// RedactionLabelsVisible and RedactionsEnabled are separate flags. Either can be set
        /// without the other through this interface.
        /// </summary>
        OptionsCache SetRedactionLabelsVisible(bool RedactionLabelsVisible);

        bool GetRedactionLabelsVisible();

        FontInfo RedactionLabelFont
        {
            get;
            set;
        }

        OptionsCache SetRedactionLabelFont(FontInfo RedactionLabelFont);

        FontInfo GetRedactionLabelFont();

        bool RedactionsEnabled
        {
            get;
            set;
        }

        OptionsCache SetRedactionsEnabled(bool RedactionsEnabled);

        bool GetRedactionsEnabled();

        // Add text to the margins of PDF pages (period/page labels)
        FontInfo MarginTextFont
        {
            get;
            set;
        }

        /// <summary>
        /// The margin-text font and the MarginText content are set separately, so each must be
        /// supplied on its own.
        /// </summary>
        OptionsCache SetMarginTextFont(FontInfo MarginTextFont);

        FontInfo GetMarginTextFont();

        MarginText MarginText
        {
            get;
            set;
        }

        OptionsCache SetMarginText(MarginText MarginText);

        MarginText GetMarginText();
        #endregion // PDF

        #region Test toggle stuff
        /// <summary>
        /// The toggle provider and the query flag have no Set or Get methods. SetTestToggles
        /// further down takes a dictionary of named booleans instead.
        /// </summary>
        IOIToggleProvider OIToggleProvider { get; set; }
        bool EnableTestToggleQueries { get; set; }
        #endregion


        #endregion // FILTERS



        #region IO Control

        /// <summary>
        /// A bare null argument to SetSourceFile is ambiguous between the string, FileInfo and
        /// Stream overloads and will not compile. It must be cast to pick one; the same applies to
        /// AddSourceFile and SetDestinationFile.
        /// </summary>
        OptionsCache SetSourceFile(string file);

        OptionsCache SetSourceFile(FileInfo file);

        // Allow versions of file for streaming
        OptionsCache SetSourceFile(Stream file);

        /// <summary>
        /// A Stream carries no file name of its own, and this overload supplies one alongside it.
        /// </summary>
        OptionsCache SetSourceFile(Stream file, string Filename);

        /// <summary>
        /// This overload has three parameters, so it never competes with the one-string overload.
        /// Its long FileSize can describe sizes well beyond Int32's 2147483647.
        /// </summary>
        OptionsCache SetSourceFile(string MemMapFileHandleName, string Filename, long FileSize);

        /// <summary>
        /// SetConversionId takes a string and returns OptionsCache, so it can be chained with the
        /// file setters.
        /// </summary>
        OptionsCache SetConversionId(string convId);

        /// <summary>
        /// The Add overloads mirror the Set overloads, with one more: AddSourceFile(string) takes a
        /// single string, matching SetSourceFile(string).
        /// </summary>
        OptionsCache AddSourceFile(FileInfo file);

        // Allow versions of file for streaming
        OptionsCache AddSourceFile(Stream file);

        OptionsCache AddSourceFile(Stream file, string Filename);

        OptionsCache AddSourceFile(string MemMapFileHandleName, string Filename, long FileSize);

        OptionsCache AddSourceFile(string filename);

        /// <summary>
        /// SetSourceFormat takes only an IFileFormat. Unlike the destination side, there is no
        /// FileFormat overload here.
        /// </summary>
        OptionsCache SetSourceFormat(IFileFormat fileId);

        /// <summary>
        /// The SetDestinationFile overloads mirror the SetSourceFile overloads, except that there
        /// is no memory-mapped variant.
        /// </summary>
        OptionsCache SetDestinationFile(string filename);

        OptionsCache SetDestinationFile(FileInfo file);

        OptionsCache SetDestinationFile(Stream file);

        OptionsCache SetDestinationFile(Stream file, string Filename);

        /// <summary>
        /// For a FileFormat argument, the overload taking FileFormat is chosen because an exact
        /// type match wins overload resolution.
        /// </summary>
        OptionsCache SetDestinationFormat(IFileFormat fileId);

        OptionsCache SetDestinationFormat(FileFormat fileId);

        /// <summary>
        /// GetDestinationFormat returns IFileFormat even when the format was set through the
        /// FileFormat overload.
        /// </summary>
        IFileFormat GetDestinationFormat();

        /// <summary>
        /// SetCallbackHandler takes a single Callback and returns OptionsCache for chaining.
        /// </summary>
        OptionsCache SetCallbackHandler(Callback callback);

        // Password Handling
        OptionsCache SetPasswordsList(List<string> Passwords);

        // Notes ID Handling
        OptionsCache SetLotusNotesId(string NotesIdFile);

        /// <summary>
        /// SetOpenForNonSequentialAccess takes a plain bool and has no matching property or getter.
        /// </summary>
        OptionsCache SetOpenForNonSequentialAccess(bool bOpenForNonSequentialAccess);
        // URL Resolution
        OptionsCache SetAllowedURLs(List<string> Urls);

        /// <summary>
        /// Sets an x.rtf template. Useless on everything but X formats
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        OptionsCache SetExportTemplate(FileInfo template);
        
        /// <summary>
        /// CreateMetricsFile follows the usual property, Set and Get triple.
        /// </summary>
        bool CreateMetricsFile { get; set; }

        OptionsCache SetCreateMetricsFile(bool createMetricsFile);

        bool GetCreateMetricsFile();

        /// <summary>
        /// Provide a single JSON formatted options string. This could come from the App.config.
        /// or a partial options passed by the server from a formatted post request 
        /// </summary>
        /// <param name="jsonOptionsString"></param>
        /// <returns></returns>
        OptionsCache SetOptions(string jsonOptionsString);

        /// <summary>
        /// Sets the options using a single serialized string wrapped inside the JSON payload.
        /// </summary>
        /// <param name="jsonPayload"></param>
        /// <param name="tagOptionsName"></param>
        /// <returns></returns>
        OptionsCache SetOptions(string jsonPayload, string tagOptionsName);

        /// <summary>
        /// This is the primary work horse method to set the options from the odpl and or App.config keys. The 
        /// dictionary contains the option key and the literal string value of the option to be set. The odpl is 
        /// input here as well as other options provided by the filter host runner.  
        /// </summary>
        /// <param name="optionsList">Dictionary of key value options</param>
        /// <returns></returns>
        OptionsCache SetOptions(Dictionary<string, object> optionsList);

        /// <summary>
        /// Gets the current values of all the options in this library.
        /// </summary>
        /// <returns>Serialized current values of all options for this conversion.</returns>
        string GetOptionsAsJsonValueString();
        /// <summary>
        /// Gets all possible options as json. converted to string with the value containing the option metatdata.
        /// </summary>
        /// <returns>Serialized metadata structure of all possible options in the library.</returns>
        string GetAllOptionsAsJson();

        /// <summary>
        /// SetTestToggles takes toggles as name-to-boolean pairs. Duplicate names cannot occur
        /// within one Dictionary.
        /// </summary>
        OptionsCache SetTestToggles(Dictionary<string, bool> Toggles);

        #endregion

        #region T Exports Ony Options

        /// <summary>
        /// This flag signals extracting until the parser hits filesize (requires a buffer) or the parser stops returning extracted content.
        /// T exports only.
        /// </summary>
        bool LimitOutput { get; set; }

        #endregion

        #region Content Intelligence
        /// <summary>
        /// The OI library supports regex password finding. This flag enables this mode and returns
        /// the hit counts and unique matches instead of the content which is wasteful.
        /// </summary>
        bool GenerateOutputHashMetric { get; set; }

        /// <summary>
        /// CreatePasswordFile has the usual triple, unlike GenerateOutputHashMetric just above,
        /// which is property only.
        /// </summary>
        bool CreatePasswordFile { get; set; }

        OptionsCache SetCreatePasswordFile(bool createPasswordFile);

        bool GetCreatePasswordFile();

        /// <summary>
        /// ProcessMemoryLimit is a signed int with no Set or Get method. Negative values are
        /// representable, and the unit is not stated.
        /// </summary>
        int ProcessMemoryLimit { get; set; }

        #endregion
    }

    /// <summary>
    /// Flags changes how combined values are formatted. HTMLExport | PDFExport, which is 5, prints
    /// as "HTMLExport, PDFExport" rather than as the number 5.
    /// </summary>
    [FlagsAttribute]   // an attribute that allows bitwise operations on the enum
    public enum OutsideInProducts
    {
        /// <summary>
        /// The six named exports use 1, 2, 4, 8, 16 and 32, so no two share a bit. A combined value
        /// can be tested one member at a time, for example (p &amp; PDFExport) != 0.
        /// </summary>
        HTMLExport=1,
        ImageExport=2,
        PDFExport=4,
        SearchExport=8,
        WebViewExport=16,
        XMLExport=32,
        /// <summary>
        /// 255 is binary 11111111. It contains every bit above, whose sum is 63, plus 64 and 128,
        /// so a value built by OR-ing all six members is 63 and does not compare equal to
        /// AllExports.
        /// </summary>
        AllExports=255
    }
}
