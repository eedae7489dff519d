namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// Where the text of a settings document is kept.
    /// </summary>
    public interface IConfigurationStorage
    {
        /// <summary>
        /// The stored text, or null when nothing has been stored yet.
        /// </summary>
        string Read();

        void Write(string content);
    }
}
