namespace Data.Wrangler.API.Enums
{
    /// <summary>
    /// Exit codes recorded for a scan that SCANPST.EXE did not run for.
    /// </summary>
    public enum ScanPstExitCode
    {
        UnknownError = -1,
        NotScanPstExe = 2,
        InvalidInputParameters = 87,
    }
}
