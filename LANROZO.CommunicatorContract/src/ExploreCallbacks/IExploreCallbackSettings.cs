/*
 * Declares the error message, source folder and state read and written on explore callback
 * settings.
 */
using VELMELIA.GenUtils.Configuration;

namespace ExploreCallbacks
{
    public interface IExploreCallbackSettings : IConfigurationSettingsContainer
    {
        string ErrorMessage { get; set; }
        string SourceFolder { get; set; }
        ExploreCallbackState State { get; set; }
    }
}
