/*
 * Severity groups for exceptions, from Critical to Info, each with a display label.
 */
using System.ComponentModel;

namespace IXVARO.Eda
{
    public enum ExceptionCategoryType
    {
        [Description("Critical Issues")]
        Critical,
        [Description("Errors")]
        Error,
        [Description("Informational")]
        Info
    }
}
