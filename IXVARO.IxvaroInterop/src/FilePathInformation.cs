namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// Anonymous type for file path information.
    /// </summary>
    public class FilePathInformation
    {
        /// <summary>
        /// Holds values read for one document; a null or empty NativeFilePath means no stored path
        /// exists.
        /// </summary>
        public string DocExtension { get; set; }
        public string NativeFilePath { get; set; }
    }
}
