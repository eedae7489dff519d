namespace Ixvaro.EdaIntegration.Exports
{
    /// <summary>
    /// Behavior for the Edl Tokenizer
    /// </summary>
    internal enum ReaderMode
    {
        /// <summary>
        /// Reading documents
        /// </summary>
        Document,
        /// <summary>
        /// Reading export
        /// </summary>
        Export
    }
}
