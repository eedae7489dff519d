// Stand-in for Aspose.Imaging.License (the library's licence check). No licence can be verified
// here, so any licence given, or none, is refused (AsposeStandIn.LicenseRefusal).
using System.IO;

namespace Aspose.Imaging
{
    public partial class License
    {
        public void SetLicense(Stream stream) => throw AsposeStandIn.LicenseRefusal.NotAccepted();
    }
}
