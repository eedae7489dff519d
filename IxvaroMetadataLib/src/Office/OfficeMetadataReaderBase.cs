using System.IO;

namespace IxvaroMetadataLib.Office
{
    abstract class OfficeMetadataReaderBase
    {
        protected DocumentProperties _items;

        /// <summary>
        /// Extracts the metadata from the given office document 
        /// </summary>
        /// <param name="stream">The office document stream.</param>
        /// <param name="flags">The flags.</param>
        /// <returns></returns>
        protected abstract void ExtractMetadata(Stream stream, PropertyFlags flags);

        /// <summary>
        /// When set, custom date properties in workbooks are shown in this time zone instead of the
        /// local one.
        /// </summary>
        public string TargetTimeZone
        {
            set; get;
        }
    }
}
