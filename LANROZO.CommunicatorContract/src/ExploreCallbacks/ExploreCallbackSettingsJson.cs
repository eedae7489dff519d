/*
 * Holds an explore callback's error message, source folder and state as a settings container. The
 * storage constructor wraps its storage in a JSON settings provider and passes it to the provider
 * constructor, which hands it to the base class.
 */
using VELMELIA.GenUtils.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace ExploreCallbacks
{
    public class ExploreCallbackSettingsJson : SettingsContainerBase, IExploreCallbackSettings, IConfigurationSettingsContainer
    {
        public ExploreCallbackSettingsJson(IConfigurationStorage storage)
            : this(new JsonConfigurationSettingsProvider(storage))
        {
        }

        public ExploreCallbackSettingsJson(IConfigurationSettingsProvider settingsProvider)
            : base(settingsProvider)
        {
        }

        private ExploreCallbackSettingsJson()
        {
        }

        /// <summary>
        /// An empty string is left out when written, and a value missing from the JSON is filled
        /// with the empty string rather than null when read.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue("")]
        public string ErrorMessage { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue("")]
        public string SourceFolder { get; set; }

        /// <summary>
        /// Written as the member name, such as "Queued", rather than as its number.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [DefaultValue("")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ExploreCallbackState State { get; set; }
    }
}
