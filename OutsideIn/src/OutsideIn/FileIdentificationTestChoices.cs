/*
 * Flag bits; All is Extended + CSV, that is 1 + 8 = 9.
 */
using System;

namespace OutsideIn
{
    [Flags]
    public enum FileIdentificationTestChoices
    {
        None = 0,
        Extended = 1,
        CSV = 8,
        All = Extended + CSV
    }
}
