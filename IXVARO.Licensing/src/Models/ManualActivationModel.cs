/*
 * Activates a license offline from a file: the file's whole text is stored on the license server
 * as a license code, then parsed into an ActivationInfo.
 */
using IXVARO.Licensing.Common.FileService;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Sentinel.Rms.Activations;

namespace IXVARO.Licensing.Models
{
    internal class ManualActivationModel : IManualActivationModel
    {
        private readonly IActivationInfoFactory ActivationInfoFactory;
        private readonly IFileReader FileReader;
        private readonly ILicenseCodePersister LicenseCodePersister;

        public ManualActivationModel(ILicenseCodePersister licenseCodePersister, IFileReader fileReader,
            IActivationInfoFactory activationInfoFactory)
        {
            LicenseCodePersister = licenseCodePersister;
            FileReader = fileReader;
            ActivationInfoFactory = activationInfoFactory;
        }

        public ActivationInfo ActivateFile(string licenseServer, string filepath)
        {
            var licenseCode = FileReader.ReadAllText(filepath);
            LicenseCodePersister.AddLicenseCode(licenseServer, licenseCode);
            // No license key exists for a file activation, so null is passed; the info is built
            // only after storing the code, so a store that throws yields no result.
            return ActivationInfoFactory.CreateNew(null, licenseCode);
        }
    }
}
