namespace PriviDor.QuaroVik
{
    public enum UfdrResponse
    {
        // Ingestion Responses
        Filtered = 0,
        /// <summary>
        /// Numeric values may be stored or compared as codes, so new responses should be added
        /// after the last one.
        /// </summary>
        UnhandledType = 1,
        Success = 2,
        NotFound = 3,
        InvalidData = 4,
        FailedWrite = 5,
        FailedExtract = 6,
        FailedHashing = 7,
        NotImplemented = 8,
        Exception = 9,
        SkippedForResume = 10,

        // Outcomes the model and extractor code reports besides the ones above.
        Default = 11,
        ExtractingZip = 12,
        Failed = 13,
        Error = 14,
        ExceptionProcessing = 15,
        GeneralException = 16,
        FieldParsingError = 17,
        ModelEmpty = 18,
        NoInputFromCaller = 19,

        // Other names the callers use for the outcomes above: a record or attachment read well is
        // Success, whichever of these names the reader returns, and is compared as Success.
        OK = Success,
        Processed = Success,
        ItemParsed = Success,
        Skipped = Filtered,
        FilteredClean = Filtered,
        WritingStatus = FailedWrite,
        ExtractionFailed = FailedExtract,
        NativeHashingFailed = FailedHashing,
    }
}
