using System.IO;
using IXVARO.EdaCommon;

namespace IXVARO.Eda.Config
{
    /// <summary>
    /// The temporary licence serial the program runs under until it gets a full licence: the one
    /// set with SetTempLicense, else the one kept in TemporaryLicense.txt in the shared settings
    /// folder. It only carries the serial; the licence server decides whether it is valid.
    /// </summary>
    public class TemporaryLicenseConfiguration : ITemporaryLicenseConfiguration
    {
        private static string SerialFile => Path.Combine(Paths.CommonSettingsDir, "TemporaryLicense.txt");

        public TemporaryLicenseConfiguration()
        {
            SearchForTempLicense();
        }

        public bool HasTemporaryLicense => !string.IsNullOrWhiteSpace(TemporaryLicenseSerial);

        public string TemporaryLicenseSerial { get; private set; } = string.Empty;

        public void SearchForTempLicense()
        {
            if (!HasTemporaryLicense && File.Exists(SerialFile))
                TemporaryLicenseSerial = File.ReadAllText(SerialFile).Trim();
        }

        public void SetTempLicense(string tempSerial)
        {
            TemporaryLicenseSerial = tempSerial?.Trim() ?? string.Empty;
        }
    }
}
