// Part of the Aspose.Imaging stand-in: the licence set from a file, as 021 ResizingEngine does.
namespace Aspose.Imaging
{
    public partial class License
    {
        /// <summary>No licence file ships, so a licence name is not found (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(string licenseName) => throw AsposeStandIn.LicenseRefusal.NotFound(licenseName);
    }
}
