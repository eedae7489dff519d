namespace EdaIntegrationContract.EDLConversion
{
    /// <summary>
    /// Interface to for EDL conversion manager.
    /// </summary>
    public interface IEDLConversionManager
    {
        /// <summary>
        /// Converts and EDL case to a Turbo Import case.
        /// </summary>
        void ConvertEDLoaderCaseToTurboImport();
    }
}
