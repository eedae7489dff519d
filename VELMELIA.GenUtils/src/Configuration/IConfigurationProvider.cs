namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// Moves the values of one settings container between its properties and its file.
    /// </summary>
    public interface IConfigurationProvider
    {
        void Load();

        void Save();
    }
}
