namespace IXVARO.LanguageRecognition
{
    /// <summary>
    /// Lets callers obtain a provider without referencing PolyglotProvider directly.
    /// </summary>
    public interface ILanguageRecognitionProviderFactory
    {
        /// <summary>
        /// Creates an instance of a language recognition provider of type ILanguageRecognitionProvider.
        /// </summary>
        ILanguageRecognitionProvider CreateLanguageRecognitionProvider();
    }
}
