/*
 * Converts Policy values to and from two string forms: the lowercase words ascp takes after
 * --policy=, and the management names Adaptive, Fixed and Trickle.
 */
using System;

namespace Norbenor.Transfer
{
    static class PolicyHelper
    {
        /// <summary>
        /// Helper function to return the string representation of the Policy enum type which ascp expects as a parameter.
        /// </summary>
        /// <param name="inPolicy"></param>
        /// <returns></returns>
        internal static string getCommandLineOption(Policy inPolicy)
        {
            string outString;
            switch (inPolicy)
            {
                case Policy.FAIR:
                    outString = "fair";
                    break;
                case Policy.FIXED:
                    outString = "fixed";
                    break;
                case Policy.HIGH:
                    outString = "high";
                    break;
                case Policy.LOW:
                    outString = "low";
                    break;
                // Unlisted values, including any cast integer, give fair.
                default:
                    outString = "fair";
                    break;
            }
            return outString;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "adaptive", an unknown name or null all fall
        /// through to FAIR.
        /// </summary>
        internal static Policy policyFromMgmtValue(string inMgmtValue)
        {
            switch (inMgmtValue)
            {
                case "Adaptive":
                    return Policy.FAIR;
                case "Fixed":
                    return Policy.FIXED;
                case "Trickle":
                    return Policy.LOW;
                default:
                    return Policy.FAIR;
            }
        }

        /// <summary>
        /// HIGH has no management name: getMgmtValue(HIGH) gives Adaptive, and
        /// policyFromMgmtValue("Adaptive") gives FAIR. A HIGH policy therefore comes back as FAIR
        /// after a round trip through these names.
        /// </summary>
        internal static string getMgmtValue(Policy inPolicy)
        {
            String outString = "";
            switch (inPolicy)
            {
                case Policy.FAIR:
                    outString = "Adaptive";
                    break;
                case Policy.FIXED:
                    outString = "Fixed";
                    break;
                case Policy.LOW:
                    outString = "Trickle";
                    break;
                default:
                    outString = "Adaptive";
                    break;
            }
            return outString;
        }
    }
}
