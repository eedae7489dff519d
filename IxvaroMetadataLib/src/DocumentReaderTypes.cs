/*
 * Names the document formats the library tells apart; DOCTYPE_UNKNOWN comes first, so it is the
 * default value.
 */
namespace IxvaroMetadataLib
{
    internal enum DocumentReaderTypes
    {
        DOCTYPE_UNKNOWN, DOCTYPE_WORD, DOCTYPE_EXCEL, DOCTYPE_POWERPOINT, DOCTYPE_POWERPOINT_OPENXML, DOCTYPE_PROJECT, DOCTYPE_VISIO,
        DOCTYPE_PDF, DOCTYPE_JPEG, DOCTYPE_TIFF, DOCTYPE_WORD_OPENXML, DOCTYPE_EXCEL_OPENXML
    }
}
