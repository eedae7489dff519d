/*
 * Picks the metadata reader for a binary Office category. Each factory instance builds one reader
 * per category up front and returns that same instance on every call, so readers are shared across
 * all documents handled by that factory.
 */
using IXVARO.FileIdentification;

namespace IXVARO.Dps.Meta.OfficeBinary
{
    public class BiffMetaFactory
    {
        private readonly IMetadataFormat _excel = new BiffExcelMeta();
        private readonly IMetadataFormat _other = new BiffGenericMeta();
        private readonly IMetadataFormat _powerpoint = new BiffPowerPointMeta();
        private readonly IMetadataFormat _word = new BiffWordMeta();
        private readonly IMetadataFormat _publisher = new BiffPublisherMeta();

        public IMetadataFormat GetOfficeBinaryMetadataFormat(OfficeCategory officeType)
        {
            switch (officeType)
            {
                case OfficeCategory.Excel:
                    return _excel;
                case OfficeCategory.PowerPoint:
                    return _powerpoint;
                case OfficeCategory.Word:
                    return _word;
                case OfficeCategory.Publisher:
                    return _publisher;
                default:
                    // Any category without its own case, including unknown ones, gets the generic
                    // reader.
                    return _other;
            }
        }
    }
}
