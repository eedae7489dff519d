using System;
using System.IO;

using OILink;
using OILink.API;

namespace OutsideIn.Factory
{
	/// <summary>
	/// Summary description for ExporterFactory.
	/// </summary>
	public class ExporterFactory {

        /// <summary>
        /// Creates a new Exporter object that can be used to perform an export
        /// operation.  The user has the ability to subscribe to interesting events
        /// by conforming to the configuration options in the OutsideIn namespace.
        /// </summary>
        /// <param name="factory">Inputted Factory which manages IO and temporaty files.
		/// Also manages the location of where the temporary files are stored.</param>
        /// <param name="oilinkConfig">Object containing of strings to look for in the
        /// OILink_errors.log.</param>
        /// <returns>A valid Exporter object that can be used </returns>
        public static Exporter NewExporter(IOILinkFactory factory, IOILinkConfiguration oilinkConfig) {
            // Only the configuration is checked here; the factory is passed to ExporterImpl
            // unchecked.
            if (oilinkConfig == null) {
                throw new InvalidDataException("OutsideIn Configuration cannot be null");
            }
            return new ExporterImpl(factory, oilinkConfig);
        }
	}
}
