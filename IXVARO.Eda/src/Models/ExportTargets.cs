/*
 * Flags for export outputs; values are powers of two so targets combine, for example Dat | Edrm is
 * 3.
 */
using System;

namespace IXVARO.Eda.Models
{
    [Flags]
    public enum ExportTargets
    {
        None = 0,
        Dat = 1,
        Edrm = 2,
        DAT_Impact = 4,
        DAT_Concordance = 8
    }
}
