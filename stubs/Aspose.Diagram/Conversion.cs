// Stand-in for Aspose.Diagram (added for 044 Production.Imaging): opening a drawing by file name
// and saving it to PDF, and the licence from a stream (refused). As with a stream, no Visio engine is here:
// opening a drawing is refused, so the save is never reached.
using System.IO;

namespace Aspose.Diagram
{
    public enum SaveFileFormat { VSDX, PDF, PNG, TIFF }

    public partial class License
    {
        /// <summary>A licence stream is not accepted (AsposeStandIn.LicenseRefusal).</summary>
        public void SetLicense(Stream stream) => throw AsposeStandIn.LicenseRefusal.NotAccepted();
    }

    public partial class Diagram
    {
        public Diagram(string fileName) : this(File.OpenRead(fileName)) { }

        public void Save(string fileName, SaveFileFormat format)
            => throw new System.NotSupportedException("Visio drawings cannot be rendered: no Visio engine is available.");
    }
}
