namespace Relativity.FilePaaS.PathValidator
{
    /// <summary>
    /// Constants that validators and suggesters share.
    /// </summary>
    public static class ValidatorConsts
    {
        /// <summary>
        /// Defines what invalid characters are replaced with.
        /// </summary>
        public const string REPLACEMENT_CHARACTER = "_";
    }
}
