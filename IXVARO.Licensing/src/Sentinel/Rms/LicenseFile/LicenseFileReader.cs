/*
 * Reads a license file and splits its text into license codes. It can also decode each code into
 * LicenseStringInformation. GetAllLicenseStringInformation builds on GetAllLicenseCodes, so both
 * read the file through IFileReader on every call.
 */
using IXVARO.Licensing.Common.FileService;
using System.Collections.Generic;
using IXVARO.Licensing.Sentinel.Rms.Activations;
using IXVARO.Licensing.Services.Deactivation;

namespace IXVARO.Licensing.Sentinel.Rms.LicenseFile
{
    internal class LicenseFileReader : ILicenseFileReader
    {
        private readonly IFileReader _fileReader;
        private readonly ILicenseCodeLocator _licenseCodeLocator;
        private readonly ILicenseStringInformationRetriever _licenseStringInformationRetriever;

        public LicenseFileReader(IFileReader fileReader, ILicenseCodeLocator licenseCodeLocator, ILicenseStringInformationRetriever licenseStringInformationRetriever)
        {
            _fileReader = fileReader;
            _licenseCodeLocator = licenseCodeLocator;
            _licenseStringInformationRetriever = licenseStringInformationRetriever;
        }

        public IEnumerable<string> GetAllLicenseCodes(string filePath)
        {
            // The whole file is read as one string on each call, and nothing is cached between
            // calls.
            var fileText = _fileReader.ReadAllText(filePath);
            return _licenseCodeLocator.GetLicenseCodes(fileText);
        }

        public IEnumerable<LicenseStringInformation> GetAllLicenseStringInformation(string filePath)
        {
            var licenseStrings = GetAllLicenseCodes(filePath);
            return _licenseStringInformationRetriever.RetrieveLicenseStringInformation(licenseStrings);
        }
    }
}
