/*
 * Contract that creates a monitor for a given checkout validator; Start also takes a validator.
 */
using IXVARO.Licensing.Sentinel.Rms.Licenses;

namespace IXVARO.Licensing.Services.Feature
{
    internal interface ICheckOutValidatorMonitorFactory
    {
        ICheckOutValidatorMonitor CreateMonitor(IRmsCheckOutValidator checkOutValidator);
    }
}
