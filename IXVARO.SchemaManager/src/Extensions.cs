/*
 * Turns a failed DbUp upgrade result into an exception: successful results pass through, otherwise
 * the error is logged and the stored exception is thrown.
 */
using DbUp.Engine;
using System;
using VELMELIA.Logging;
namespace IXVARO.SchemaManager
{
    internal static class Extensions
    {
        public static void ThrowIfError(this DatabaseUpgradeResult result)
        {
            if (result.Successful)
                return;

            Log.Error($"DbUp action failed, Exception: {result.Error.ToLogMessage(20)}");
            throw result.Error;
        }
    }
}
