/*
 * Names four text sources: OCR, extracted, linked and printed text.
 */
namespace DiscoveryPortal.Ixvaro
{
    public enum TextPriority 
    { 
        OcrText, 
        ExtractedText, 
        LinkedText, 
        PrintedText 
    }
}
