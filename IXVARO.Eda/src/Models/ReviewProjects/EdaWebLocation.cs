using System;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    ///     A representation of the machine running the web service
    /// </summary>
    public class EdaWebLocation : IEdaWebLocation
    {
        /// <summary>
        /// Both parts are required; an empty string is rejected the same as null, and both cases
        /// raise ArgumentNullException.
        /// </summary>
        internal EdaWebLocation(string hostname, string port)
        {
            if (string.IsNullOrEmpty(hostname))
            {
                throw new ArgumentNullException("hostname");
            }

            if (string.IsNullOrEmpty(port))
            {
                throw new ArgumentNullException("port");
            }

            // Joined with a colon and no scheme, for example "host1" and "8080" give "host1:8080".
            Location = hostname + ":" + port;
        }

        public string Location { get; }

        /// <summary>
        /// Gets a new, populated <see cref="IEdaWebLocation"/> object.
        /// </summary>
        /// <param name="hostname">The name of the machine running the web service</param>
        /// <param name="port">The port being used for IIS</param>
        /// <returns>
        /// A new, populated <see cref="IEdaWebLocation"/> object
        /// </returns>
        public static IEdaWebLocation New(string hostname, string port)
        {
            return new EdaWebLocation(hostname, port);
        }
    }
}
