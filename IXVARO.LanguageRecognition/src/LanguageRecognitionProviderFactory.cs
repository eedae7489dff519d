namespace IXVARO.LanguageRecognition
{
    /// <summary>
    /// Simple class for creating LanguageRecognition provider instances.
    /// You can use this class to wrap language detection functionality that you
    /// can then use via Reflection.
    /// </summary>
    public class LanguageRecognitionProviderFactory : ILanguageRecognitionProviderFactory
    {
        /// <summary>
        /// Each call builds a new PolyglotProvider with its own engine, so providers never share
        /// settings.
        /// </summary>
        public ILanguageRecognitionProvider CreateLanguageRecognitionProvider()
        {
            return new PolyglotProvider();
        }
    }
}
