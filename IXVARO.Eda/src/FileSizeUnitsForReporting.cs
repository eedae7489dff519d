/*
 * Unit for reported sizes, megabytes or gigabytes, labelled by its abbreviation.
 */
using System.ComponentModel;

namespace IXVARO.Eda
{
    public enum FileSizeUnitsForReporting
    {
        [Description("MB")]
        Megabytes,
        [Description("GB")]
        Gigabytes
    }
}
