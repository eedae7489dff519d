/*
 * Public identifiers for licensable features. The first seven values are powers of two and the
 * rest run from 65 to 89, but the enum is not marked [Flags]. No member is 0, so
 * LitLicensingClient treats default(EdaLicense) as no match.
 */
namespace IXVARO.Eda.Licensing
{
    public enum EdaLicense
    {
        Worker = 1,
        Primary = 2,
        OcrExpervision = 4,
        OcrAbbyy = 8,
        Web = 16,
        NearDup = 32,
        AlCoder = 64,
        IxvaroEdit = 65,
        IxvaroScan = 66,
        IxvaroPrint = 67,
        IxvaroEndorse = 68,
        IxvaroAdmin = 69,
        IxvaroOcr2 = 70,
        IxvaroCdpub = 71,
        IxvaroTsi = 72,
        IxvaroEdloader = 73,
        IxvaroEprint = 74,
        IxvaroTiff = 75,
        IxvaroFulltext = 76,
        Maintenance = 77,
        IxvaroEnterprise = 78,
        WebReview = 79,
        IxvaroImportAgent = 80,
        PriviDorCollect = 81,
        PriviDorDataWrangler = 82,
        PriviDorClarity = 83,
        IxvaroImagingAgent = 84,
        DiscoveryPortalConnectorRelativity = 85,
        DalveVanSite = 86,
        DalveVanTaskWorkerImaging = 87,
        DalveVanTaskWorkerProduction = 88,
        DalveVanBulkRedaction = 89,
    }
}
