/*
 * Names the expander chosen for a container or compound item. The values run 0 to 29 and are not
 * flags. Combined formats get their own values, so TarGzExpander (13) is separate from TarExpander
 * (9) and GzExpander (10).
 */
namespace IXVARO.Dps
{
    public enum Expanders
    {
        None = 0,
        PstExpander = 1,
        PstItemExpander = 2,
        NsfExpander = 3,
        NsfItemExpander = 4,
        MboxExpander = 5,
        DbxExpander = 6,
        PkExpander = 7,
        RarExpander = 8,
        TarExpander = 9,
        GzExpander = 10,
        Bz2Expander = 11,
        ZExpander = 12,
        TarGzExpander = 13,
        TarBzExpander = 14,
        TarZExpander = 15,
        SevenZipExpander = 16,
        MsgExpander = 17,
        MimeMessageExpander = 18,
        BiffExpander = 19,
        BiffPowerPointExpander = 20,
        PdfPortfolioExpander = 21,
        OpenDocExpander = 22,
        OpenXmlExpander = 23,
        E01EncaseExpander = 24,
        RawForensicImageExpander = 25,
        PdfExpander = 26,
        RtfExpander = 27,
        IcsExpander = 28,
        UfdrExpander = 29
    }
}
