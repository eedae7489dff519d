namespace IXVARO.Eda.Licensing
{
    /// <summary>
    /// Configuration values that are consumed by the licensing clients.
    /// </summary>
    public class LicenseConfiguration
    {
        /// <summary>
        /// One instance is passed to every client the factory creates.
        /// </summary>
        public string SoftwareLicensingServer { get; set; }

        public string SoftwareLicensingValidationExecutable { get; set; }

        public string TemporarySerial { get; set; }
    }
}
