// Stand-in for Aspose.Imaging.License (the library's licence check). No licence can be verified
// here, so any licence given is refused; without one the library works unlicensed (evaluation
// mode), as the real one does when no licence is set.
using System;
using System.IO;

namespace Aspose.Imaging
{
    public partial class License
    {
        public void SetLicense(Stream stream)
        {
            if (stream == null)
            {
                // No licence applied: the library stays in evaluation mode.
                return;
            }
            throw new InvalidOperationException("The licence could not be verified; no licence is accepted by this stand-in.");
        }
    }
}
