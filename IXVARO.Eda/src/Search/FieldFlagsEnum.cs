namespace IXVARO.Eda.Search
{
    /// <summary>
    /// Bit flags in powers of two, combined with bitwise OR; 256 is unused. Example:
    /// SkipFilenameField plus SkipDocumentProperties gives 3.
    /// </summary>
    public enum FieldFlagsEnum
    {
        dtsoFfSkipFilenameField = 1,
        dtsoFfSkipDocumentProperties = 2,
        dtsoFfHtmlShowLinks = 4,
        dtsoFfHtmlShowImgSrc = 8,
        dtsoFfHtmlShowComments = 16,
        dtsoFfHtmlShowScripts = 32,
        dtsoFfHtmlShowStylesheets = 64,
        dtsoFfHtmlShowMetatags = 128,
        dtsoFfHtmlNoHeaderFields = 512,
        dtsoFfOfficeSkipHiddenContent = 1024,
        dtsoFfXmlHideFieldNames = 2048,
        dtsoFfShowNtfsProperties = 4096,
        dtsoFfXmlSkipAttributes = 8192,
        dtsoFfSkipFilenameFieldPath = 16384,
        dtsoFfPdfSkipAttachments = 32768,
        // the case default: the first field of a document makes its filter, fields are stored only
        AutoCreateFilterFirstField = 65536,
        StoredOnly = 131072
    }
}
