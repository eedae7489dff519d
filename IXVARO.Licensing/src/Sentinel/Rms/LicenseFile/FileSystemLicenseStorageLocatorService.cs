/*
 * Builds a fixed license file path under the 32-bit common files special folder and ignores the
 * license server argument.
 */
using IXVARO.Licensing.Common.FileService;
using System.IO;

namespace IXVARO.Licensing.Sentinel.Rms.LicenseFile
{
    internal class FileSystemLicenseStorageLocatorService : ILicenseStorageLocatorService
    {
        private readonly ISpecialFolders SpecialFolders;

        public FileSystemLicenseStorageLocatorService(ISpecialFolders specialFolders)
        {
            SpecialFolders = specialFolders;
        }

        public string GetActualLicenseFile(string licenseServer)
        {
            var programFilesFolder =
                SpecialFolders.GetSpecialFolder(SpecialFolder.CommonFilesX86);

            // The path is built without checking that the file exists. It is therefore never
            // blank, and in a composite locator it stops the search at this locator.
            var directory = Path.Combine(programFilesFolder,
                "SafeNet Sentinel",
                "Sentinel RMS License Manager",
                "WinNT",
                "lservrc");

            return directory;
        }
    }
}
