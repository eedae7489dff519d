using System;

namespace DiscoveryPortal.Domain.DataWrangling.States
{
    /// <summary>
    /// Represents the result of the validation process of a PST file using the
    /// ScanPST tool.
    /// </summary>
    /// <param name="BackupCompleted">Boolean indicating whether initial backup
    ///                               process completed successfully.</param>
    /// <param name="ScanFinished">Boolean indicating whether scan completed and was successful.</param>
    /// <param name="ValidPst">Boolean indicating whether the tool labelled the checked file as 
    ///                        a valid PST file.</param>
    /// <param name="ExitCode">Numeric value representing the "exit code"/Status returned by the ScanPST
    ///                   tool.</param>
    public sealed record ScanPstState(bool BackupCompleted,
                                      bool ScanFinished,
                                      bool ValidPst,
                                      int ExitCode);

}
