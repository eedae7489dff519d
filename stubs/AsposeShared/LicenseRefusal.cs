// Stand-in helper shared by the Aspose stand-ins (linked into each): the licence check behind
// License.SetLicense. No licence file ships with the program and none can be verified here, so
// every licence is refused, as the library refuses one it can't find or accept: a licence named
// by file name or path is not found (one that is there is not accepted), and a licence stream,
// or none, is not accepted.
using System;
using System.IO;

namespace AsposeStandIn
{
    internal static class LicenseRefusal
    {
        public static Exception NotFound(string licenseName) =>
            File.Exists(licenseName) ? NotAccepted() : new InvalidOperationException($"Cannot find license '{licenseName}'.");

        public static Exception NotAccepted() =>
            new InvalidOperationException("The license is not accepted: no licence can be verified here.");
    }
}
