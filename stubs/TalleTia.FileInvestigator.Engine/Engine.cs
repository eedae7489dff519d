// Stand-in for TalleTia.FileInvestigator.Engine, the managed wrapper of the native File
// Investigator file-signature engine (not served by any registry). The engine works only under a
// registration key it can verify; the stand-in holds no key database, so it verifies no key and
// every call answers ErrorReturnCodes.ExpiredRegistrationKey, as the engine does for a key it
// refuses. Nothing is identified or described.
namespace TalleTia.FileInvestigator
{
    public class Engine
    {
        public string Key { get; set; }
        public AnalysisStagesOptions AnalysisStages { get; set; }
        public AddChecksumHashOptions AddChecksumHash { get; set; }
        public AddDirectoriesOptions AddDirectories { get; set; }
        public GetDetailsOptions GetDetails { get; set; }
        public ProcessFlagsOptions ProcessFlags { get; set; }
        public int TextFileSearchDepth { get; set; }

        public int DescriptionNumber { get; private set; }
        public AccuracyLevels AccuracyLevel { get; private set; }

        public string DescName { get; private set; }
        public string[] DescValidExtensionsName { get; private set; } = new string[0];
        public string[] DescValidMIMEsName { get; private set; } = new string[0];
        public uint DescContentFlags { get; private set; }
        public uint DescPlatformFlags { get; private set; }
        public uint DescStorageFlags { get; private set; }

        public string BackgroundOriginator { get; private set; }
        public string BackgroundNotes { get; private set; }
        public string BackgroundViewSW { get; private set; }
        public string BackgroundEditSW { get; private set; }
        public string BackgroundConvertSW { get; private set; }
        public string BackgroundReferences { get; private set; }

        public ErrorReturnCodes IdentifyFileNET(string path) => ErrorReturnCodes.ExpiredRegistrationKey;

        public ErrorReturnCodes IdentifyFileNET(string name, byte[] buffer, uint length) => ErrorReturnCodes.ExpiredRegistrationKey;

        public ErrorReturnCodes GetDescriptionNET(int fileType, int options) => ErrorReturnCodes.ExpiredRegistrationKey;

        public ErrorReturnCodes GetBackgroundNET(int fileType) => ErrorReturnCodes.ExpiredRegistrationKey;
    }
}
