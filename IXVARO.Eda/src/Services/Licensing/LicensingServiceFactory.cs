namespace IXVARO.Eda.Services.Licensing
{
    /// <summary>
    /// Factory for creating instances of <see cref="ILicensingService"/>.
    /// </summary>
    public static class LicensingServiceFactory
    {
        /// <summary>
        /// Creates an instance of <see cref="ILicensingService"/> wrapping
        /// all default license clients.
        /// </summary>
        /// <returns></returns>
        public static ILicensingService CreateLicensingService()
        {
            // Uses the default set of license clients.
            return CreateLicensingService(LicenseClients.Default);
        }
        /// <summary>
        /// Creates an instance of <see cref="ILicensingService"/> wrapping
        /// the specified license clients.
        /// </summary>
        /// <param name="licenseClients">
        /// The <see cref="LicenseClients"/> to include in the returned service, indicating
        /// where licensing/license checkouts should be queried.
        /// </param>
        /// <returns></returns>
        public static ILicensingService CreateLicensingService(LicenseClients licenseClients)
        {
            return new LicensingService(licenseClients);
        }
    }
}
