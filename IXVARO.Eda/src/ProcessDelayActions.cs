/*
 * Whether a delayed process starts by itself or waits, which is shown as Disabled by User.
 */
using System.ComponentModel;

namespace IXVARO.Eda
{
    public enum ProcessDelayActions
    {
        [Description("Start Automatically")]
        StartAutomatically,

        [Description("Disabled by User")]
        WaitForUser
    }
}
