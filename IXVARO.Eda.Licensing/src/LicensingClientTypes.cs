/*
 * Bit flags, so Software | Temporary, with value 3, selects both client types.
 */
using System;

namespace IXVARO.Eda.Licensing
{
    [Flags]
    public enum LicensingClientTypes
    {
        Software = 1,
        Temporary = 2
    }
}
