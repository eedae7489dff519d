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
    }
}
