namespace VELMELIA.RelativityApi.Authorizaion
{
    using System;

    using Newtonsoft.Json;

    /// <summary>
    /// Defines the <see cref="RelAuthInfo" />.
    /// </summary>
    [Serializable]
    public class RelAuthInfo
    {
        /// <summary>
        /// Defines the KeplerUri.
        /// </summary>
        public string KeplerUri;

        /// <summary>
        /// Defines the Password.
        /// </summary>
        public string Password;

        /// <summary>
        /// Defines the RestApiUri.
        /// </summary>
        public string RestApiUri;

        /// <summary>
        /// Defines the ServicesUri.
        /// </summary>
        public string ServicesUri;

        /// <summary>
        /// Defines the Username.
        /// </summary>
        public string Username;

        /// <summary>
        /// Defines the WebApiUri.
        /// </summary>
        public string WebApiUri;

        /// <summary>
        /// Convert Json to RelAuthInfo object
        /// </summary>
        /// <param name="json">The JSON object to convert to object.</param>
        public static RelAuthInfo FromJson(string json)
        {
            // A null or empty input, or the JSON literal null, gives back null rather than an
            // object. Malformed JSON throws. Fields missing from the text stay null.
            return JsonConvert.DeserializeObject<RelAuthInfo>(json);
        }

        /// <summary>
        /// Converts this object to JSON.
        /// </summary>
        public string ToJson()
        {
            // Every public field goes into the output, Password included in plain text. Any stored
            // copy therefore holds the credentials.
            return JsonConvert.SerializeObject(this);
        }
    }
}
