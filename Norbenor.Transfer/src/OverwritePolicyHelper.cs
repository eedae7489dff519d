/*
 * Turns an OverwritePolicy value into the word written after --overwrite= on the ascp command
 * line.
 */
using System;

namespace Norbenor.Transfer
{
    /// <summary>
    /// Helper to return the ascp string representation the corresponding OverwritePolicy.
    /// </summary>
    static class OverwritePolicyHelper
    {
        internal static string getCommandLineOption(OverwritePolicy inOverwritePolicy)
        {
            String outString = "";
            switch (inOverwritePolicy)
            {
                case OverwritePolicy.DIFFERENT:
                    outString = "diff";
                    break;
                case OverwritePolicy.ALWAYS:
                    outString = "always";
                    break;
                // XferParams.buildCommand writes its own -o Overwrite=diff,Overwrite=older option
                // for this value and never calls this helper with it, so this string is reached
                // only by other callers.
                case OverwritePolicy.DIFFERENT_AND_OLDER:
                    outString = "diff+older";
                    break;
                case OverwritePolicy.NEVER:
                    outString = "never";
                    break;
                case OverwritePolicy.OLDER:
                    outString = "older";
                    break;
                // Any value not listed, such as an integer cast to the enum, gives diff, the same
                // as DIFFERENT.
                default:
                    outString = "diff";
                    break;
            }
            return outString;
        }
    }
}
