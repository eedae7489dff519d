// Stand-in for the ABBYY FineReader Engine interop: the engine, document, layout and parameter
// objects 069 uses, as plain interfaces (only the native engine implements them).
using System.Collections;

namespace FREngine
{
    public interface IEngine
    {
        string ApplicationTitle { get; set; }
        void StartLogging(string LogFileName, bool WriteAdditionalInfo);
        FRDocument CreateFRDocument();
        IntsCollection CreateIntsCollection();
        Region CreateRegion();
        CharParams CreateCharParams();
        DocumentProcessingParams CreateDocumentProcessingParams();
        TextExportParams CreateTextExportParams();
        HTMLExportParams CreateHTMLExportParams();
        PDFExportParams CreatePDFExportParams();
        RTFExportParams CreateRTFExportParams();
    }

    public interface FRDocument
    {
        string TempDir { get; set; }
        FRPages Pages { get; }
        void AddImageFile(string ImageFileName, object ImageFileOpeningParams, IntsCollection PageIndices);
        void Synthesize(DocumentSynthesisParams SynthesisParams);
        void Export(string FileName, FileExportFormatEnum ExportFormat, object ExportParams);
    }

    public interface FRPages : IEnumerable
    {
        FRPage this[int Index] { get; }
        int Count { get; }
    }

    /// <summary>Also has an embedded copy in 069 (src/FREngine/IFRPage.cs).</summary>
    public interface IFRPage
    {
        Layout Layout { get; set; }
        void PreprocessAnalyzeRecognize(PageProcessingParams PageProcessingParams = null);
        bool Flush(bool IsSaveRequired);
    }

    public interface FRPage : IFRPage
    {
    }

    public interface IntsCollection : IEnumerable
    {
        int Count { get; }
        void Add(int Value);
        void DeleteAll();
    }

    public interface Region
    {
        void AddRect(int Left, int Top, int Right, int Bottom);
        void CopyFrom(Region Other);
    }

    public interface Layout
    {
        LayoutBlocks Blocks { get; }
    }

    /// <summary>Also has an embedded copy in 069 (src/FREngine/ILayoutBlocks.cs).</summary>
    public interface ILayoutBlocks : IEnumerable
    {
        IBlock this[int Index] { get; }
        int Count { get; }
        void DeleteAt(int Index);
        IBlock AddNew(BlockTypeEnum BlockType, Region BlockRegion = null, int Position = -1);
    }

    public interface LayoutBlocks : ILayoutBlocks
    {
    }

    public interface IBlock
    {
        BlockTypeEnum Type { get; }
        Region Region { get; }
        TextBlock GetAsTextBlock();
        TableBlock GetAsTableBlock();
    }

    public interface Block : IBlock
    {
    }

    public interface TextBlock
    {
        Text Text { get; }
    }

    public interface TableBlock
    {
        TableCells Cells { get; }
    }

    public interface TableCells : IEnumerable
    {
        TableCell this[int Index] { get; }
        int Count { get; }
    }

    public interface TableCell
    {
        IBlock Block { get; }
    }

    public interface Text
    {
        Paragraphs Paragraphs { get; }
        void AppendEmptyParagraph();
    }

    public interface Paragraphs : IEnumerable
    {
        Paragraph this[int Index] { get; }
        int Count { get; }
    }

    public interface Paragraph
    {
        string Text { get; }
        Words Words { get; }
        void GetCharParams(int Position, CharParams CharParams);
        void Insert(int Position, string Text, CharParams CharParams);
        void InsertParagraphBreak(int Position, CharParams CharParams);
    }

    public interface Words : IEnumerable
    {
        Word this[int Index] { get; }
        int Count { get; }
    }

    public interface Word
    {
        string Text { get; }
        int FirstSymbolPosition { get; }
    }

    public interface CharParams
    {
        int Left { get; }
        int Top { get; }
        int Right { get; }
        int Bottom { get; }
        bool IsSuspicious { get; }
    }

    public interface DocumentProcessingParams
    {
        bool PerformSynthesis { get; set; }
        PageProcessingParams PageProcessingParams { get; }
        DocumentSynthesisParams SynthesisParamsForDocument { get; }
    }

    public interface PageProcessingParams
    {
        bool PerformPreprocessing { get; set; }
        PagePreprocessingParams PagePreprocessingParams { get; }
        ObjectsExtractionParams ObjectsExtractionParams { get; }
        PageAnalysisParams PageAnalysisParams { get; }
        RecognizerParams RecognizerParams { get; }
        PageSynthesisParams SynthesisParamsForPage { get; }
    }

    public interface PagePreprocessingParams
    {
        bool CorrectOrientation { get; set; }
        OrientationDetectionParams OrientationDetectionParams { get; }
        bool CorrectInvertedImage { get; set; }
        GeometryCorrectionModeEnum GeometryCorrectionMode { get; set; }
        ResolutionCorrectionModeEnum ResolutionCorrectionMode { get; set; }
    }

    public interface OrientationDetectionParams
    {
        OrientationDetectionModeEnum OrientationDetectionMode { get; set; }
    }

    public interface ObjectsExtractionParams
    {
        bool DetectMatrixPrinter { get; set; }
        bool DetectPorousText { get; set; }
        bool FastObjectsExtraction { get; set; }
        bool DetectTextOnPictures { get; set; }
    }

    public interface PageAnalysisParams
    {
        bool EnableTextExtractionMode { get; set; }
        bool ProhibitModelAnalysis { get; set; }
    }

    public interface RecognizerParams
    {
        bool FastMode { get; set; }
        bool BalancedMode { get; set; }
        bool DetectLanguage { get; set; }
        int TextTypes { get; set; }
        void SetPredefinedTextLanguage(string Language);
    }

    public interface PageSynthesisParams
    {
        ThreeStatePropertyValueEnum AllowGrayTextColor { get; set; }
        ThreeStatePropertyValueEnum DetectTextColor { get; set; }
        ThreeStatePropertyValueEnum CorrectDynamicRange { get; set; }
        ThreeStatePropertyValueEnum DetectBackgroundColor { get; set; }
        bool DetectDocumentLinks { get; set; }
        bool DetectHyperlinks { get; set; }
        bool DetectFontFormattingAtPageLevel { get; set; }
        FontFormattingDetectionParams FontFormattingDetectionParams { get; }
    }

    public interface DocumentSynthesisParams
    {
        bool DetectFontFormatting { get; set; }
        FontFormattingDetectionParams FontFormattingDetectionParams { get; }
    }

    public interface FontFormattingDetectionParams
    {
        bool DetectBold { get; set; }
        bool DetectDropCaps { get; set; }
        bool DetectFontSize { get; set; }
        bool DetectItalic { get; set; }
        bool DetectSerifs { get; set; }
        bool DetectSmallCaps { get; set; }
        bool DetectFontFamily { get; set; }
        bool DetectSpacing { get; set; }
        bool DetectScaling { get; set; }
        bool DetectSubscriptsSuperscripts { get; set; }
        bool DetectUnderlineStrikeout { get; set; }
    }

    public interface TextExportParams
    {
        bool UsePageBreaks { get; set; }
        TextEncodingTypeEnum EncodingType { get; set; }
        bool InsertEmptyLineBetweenParagraphs { get; set; }
    }

    public interface PictureExportParams
    {
        int Resolution { get; set; }
        int ColorPictureFormats { get; set; }
    }

    public interface HTMLExportParams
    {
        bool KeepLines { get; set; }
        HTMLSynthesisModeEnum HTMLSynthesisMode { get; set; }
        PictureExportParams PictureExportParams { get; }
        bool WritePictures { get; set; }
    }

    public interface RTFExportParams
    {
        bool KeepLines { get; set; }
        bool KeepPages { get; set; }
        PictureExportParams PictureExportParams { get; }
        bool WritePictures { get; set; }
        RTFPageSynthesisModeEnum PageSynthesisMode { get; set; }
    }

    public interface PDFFeatures
    {
        FontEmbeddingModeEnum FontEmbeddingMode { get; set; }
        bool EnableLinearization { get; set; }
        bool ReplaceUncertainWordsWithImage { get; set; }
    }

    public interface PDFPictureCompressionParams
    {
        int ColorPictureFormats { get; set; }
    }

    public interface PDFExportParams
    {
        PDFFeatures PDFFeatures { get; }
        PDFExportModeEnum TextExportMode { get; set; }
        PDFPictureCompressionParams PictureCompressionParams { get; }
        PDFMRCModeEnum MRCMode { get; set; }
        PDFExportScenarioEnum Scenario { get; set; }
        PDFAComplianceModeEnum PDFAComplianceMode { get; set; }
    }
}
