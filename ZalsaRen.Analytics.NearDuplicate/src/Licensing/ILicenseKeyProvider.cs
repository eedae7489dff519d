/*
 * Supplies the license keys available to the component.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Licensing
{
    internal interface ILicenseKeyProvider
    {
        IEnumerable<IPolarisKey> GetKeys();
    }
}
