/*
 * Handles Publisher files by passing every call straight to a BiffGenericMeta created once per
 * instance, so no Publisher-specific reading happens here.
 */
using System.IO;

namespace IXVARO.Dps.Meta.OfficeBinary
{
    internal class BiffPublisherMeta : BiffMetaBase
    {
        private readonly BiffGenericMeta _genericRdr;

        public BiffPublisherMeta()
        {
            _genericRdr = new BiffGenericMeta();
        }

        public override void ExtractBiffMetadata(Stream inputStream, DpsDocument target, MetadataFlags metadataFlag)
        {
            _genericRdr.ExtractBiffMetadata(inputStream, target, metadataFlag);
        }
    }
}
