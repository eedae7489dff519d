/*
 * Result of an activation, filled only inside the library through internal setters: the license
 * key used and the activation IDs it produced.
 */
using System.Collections.Generic;

namespace IXVARO.Licensing.Core
{
    public class ActivationInfo
    {
        public IEnumerable<string> ActivationIds { internal set; get; }
        public string LicenseKey { internal set; get; }
    }
}
