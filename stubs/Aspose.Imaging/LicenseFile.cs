// Part of the Aspose.Imaging stand-in: the licence set from a file, as 021 ResizingEngine does.
using System.IO;

namespace Aspose.Imaging
{
    public partial class License
    {
        /// <summary>
        /// A licence file that is not there leaves the library in evaluation mode, as no licence
        /// given; a licence file that is there is refused like any licence.
        /// </summary>
        public void SetLicense(string licenseName)
        {
            if (string.IsNullOrEmpty(licenseName) || !File.Exists(licenseName))
            {
                SetLicense((Stream)null);
                return;
            }
            using (var stream = File.OpenRead(licenseName))
            {
                SetLicense(stream);
            }
        }
    }
}
