using System;

namespace OutsideIn
{
    class OILibUtilities
    {
        /// <summary>
        /// Returns false for any non-enum type. For a flags enum it checks the string form, because
        /// Enum.IsDefined rejects valid flag combinations.
        /// </summary>
        public static bool IsValidEnum(Type t, Object v)
        {
            bool retval = false;
            
            // Check if the type is valid and a enum
            if (t.IsEnum)
            {
                // Check if type is declared as flags
                if (t.IsDefined(typeof(FlagsAttribute), false))
                {
                    // Check first char to make sure that the value maps to named flags
                    char cCheck = v.ToString()[0];
                    // Enum.ToString gives names for values made only of named flags and falls back
                    // to digits (with a possible leading minus) otherwise. A null v throws here.
                    if ((cCheck < '0' || cCheck > '9') && cCheck != '-')
                        retval = true;
                }
                else
                {
                    // Throws if v is neither of the enum's type nor of its underlying type.
                    retval = Enum.IsDefined(t, v);
                }
            }
            return retval;
        }
    }
}
