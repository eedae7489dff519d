namespace VELMELIA.RelativityApi.Common.Enums
{
    // The import settings convert these to and from the platform's import enums by number, so
    // each value keeps the number of the platform member with the same name.

    public enum ImportAuditLevel
    {
        FullAudit = 0,
        NoSnapshot = 1,
        NoAudit = 2
    }

    public enum OverlayBehavior
    {
        UseRelativityDefaults = 0,
        MergeAll = 1,
        ReplaceAll = 2
    }

    public enum OverwriteModeEnum
    {
        Append = 0,
        Overlay = 1,
        AppendOverlay = 2
    }

    public enum NativeFileCopyModeEnum
    {
        DoNotImportNativeFiles = 0,
        CopyFiles = 1,
        SetFileLinks = 2
    }
}
