/*
 * Runs an action and swallows any exception it throws, so the caller continues whether or not it
 * succeeded.
 */
using System;

namespace IXVARO.Analytics.Common.Combinators
{
    public static class Actions
    {
        public static void IgnoreExceptions(Action act)
        {
            try
            {
                act();
            }
            catch (Exception)
            {
                // Ignore any error...
            }
        }
    }
}
