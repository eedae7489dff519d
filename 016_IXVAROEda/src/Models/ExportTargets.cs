using System;

namespace IXVARO.Eda.Models
{
    [Flags]
    public enum ExportTargets
    {
        None = 0,
        Dat = 1,
        Edrm = 2
    }
}
