namespace IXVARO.SevenZipUtils.SevenZipLib
{
    /// <summary>
    /// Outcome of opening an archive or extracting one entry. The numbers follow 7-Zip's extract
    /// operation results; Success is the same value as OK.
    /// </summary>
    public enum OperationResult
    {
        OK = 0,
        Success = OK,
        UnsupportedMethod = 1,
        DataError = 2,
        CrcError = 3,
        IncorrectPassword = 9
    }
}
