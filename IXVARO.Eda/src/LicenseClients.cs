using System;

namespace IXVARO.Eda
{
    /// <summary>
    /// Clients of the license server that the IXVARO License Library supports.
    /// </summary>
    [Flags]
    public enum LicenseClients
    {
        Software = 0x1,
        Temporary = 0x2,
        /// <summary>
        /// Default combines both bits, giving value 3. OnPremise is an alias equal to Software,
        /// value 1.
        /// </summary>
        Default = Software | Temporary,
        OnPremise = Software
    }
}
