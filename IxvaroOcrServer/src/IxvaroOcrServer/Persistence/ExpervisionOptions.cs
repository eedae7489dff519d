using static IxvaroOcrServer.Persistence.Expervision;

namespace IxvaroOcrServer.Persistence
{
    /// <summary>
    /// The RTK option sets ExpervisionEngine offers, named after the engine's constants in
    /// <see cref="Expervision"/>.
    /// </summary>
    public enum RTKLocate
    {
        RTKLOCATE_AUTO_LAYOUT = RTKLOCATE_NORMAL,
        RTKLOCATE_SINGLE_COLUMN = RTKLOCATE_FORCESINGLE
    }

    /// <summary>
    /// Page qualities (recognize methods) and the server's own auto-rotate choices, which are not
    /// passed to the engine.
    /// </summary>
    public enum RTKRecog
    {
        RTKRECOG_NOAUTOROTATE = 0,
        RTKRECOG_PAGEROTATE = 1,
        RTKRECOG_BINARYROTATE = 2,
        RTKRECOG_PLAIN = RTKQUALITY_NORMAL,
        RTKRECOG_FAX = RTKQUALITY_NORMAL_DEGRADED,
        RTKRECOG_LASER = RTKQUALITY_DOTMATRIX,
        RTKRECOG_MATRIX = RTKQUALITY_DOTMATRIX_DEGRADED
    }

    public enum RTKLanguages
    {
        RTKLANG_ENGLISH = RTK_ENGLISH,
        RTKLANG_FRENCH = RTK_FRENCH,
        RTKLANG_GERMAN = RTK_GERMAN,
        RTKLANG_ITALIAN = RTK_ITALIAN,
        RTKLANG_SPANISH = RTK_SPANISH,
        RTKLANG_PORTUGUESE = RTK_PORTUGUESE,
        RTKLANG_DANISH = RTK_DANISH,
        RTKLANG_DUTCH = RTK_DUTCH,
        RTKLANG_NORWEGIAN = RTK_NORWEGIAN,
        RTKLANG_SWEDISH = RTK_SWEDISH
    }

    public enum RTKExportPict
    {
        RTKEXPORTPICT_EMBEDDED = RTKEXPORT_PICT_EMBEDDED,
        RTKEXPORTPICT_AS_FILE = RTKEXPORT_PICT_FILE
    }

    /// <summary>Page splitting of exports: a form feed between pages splits every page.</summary>
    public enum RTKExportSplitOption
    {
        RTKSPLIT_NONE = RTKEXPORT_NOSPLIT,
        RTKSPLIT_BLANK = RTKEXPORT_SPLITONBLANK,
        RTKSPLIT_FORMFEED = RTKEXPORT_SPLITEVERYPAGE
    }

    /// <summary>
    /// How pictures are located: kept as bitmaps, or as bitmaps within polygons. The engine's own
    /// values for these are not among the constants in the code; these are the server's.
    /// </summary>
    public enum RTKLocatePictures
    {
        RTKLOCATEPIC_BITMAPPICTURES = 0,
        RTKLOCATEPIC_BITMAPINPOLYGONS = 1
    }
}
