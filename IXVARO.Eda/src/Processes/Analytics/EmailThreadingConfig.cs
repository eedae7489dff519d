namespace IXVARO.Eda.Processes.Analytics
{
    /// <summary>
    /// Carries the license code for email threading.
    /// </summary>
    public class EmailThreadingConfig
    {
        public int LicenseCode { get; set; }
    }
}
