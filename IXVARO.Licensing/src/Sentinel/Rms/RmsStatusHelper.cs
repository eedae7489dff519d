/*
 * Classifies integer RMS status codes with one predicate per outcome. Zero is the only success
 * value. Each other predicate matches one fixed code, except HasNoMoreLicenses, which accepts two.
 */
namespace IXVARO.Licensing.Sentinel.Rms
{
    internal static class RmsStatusHelper
    {
        public static bool HasNoMoreClients(int status)
        {
            return 210009 == status;
        }

        public static bool HasNoMoreCommuter(int status)
        {
            return 210072 == status;
        }

        public static bool HasNoMoreFeatures(int status)
        {
            return 210010 == status;
        }
        public static bool HasNoMoreLicenses(int status)
        {
            // Either code counts, so RmsCheckInCheckOut.CheckOut raises NoMoreLicensesException
            // for both.
            return status == 210139 ||
                   status == 214102;
        }

        public static bool IsLicenseCodeAlreadyActivated(int status)
        {
            return 210093 == status;
        }

        public static bool IsSuccessful(int status)
        {
            // Every non-zero code, negative ones included, counts as failure.
            return status == 0;
        }

        public static bool LicenseExpired(int status)
        {
            return 214109 == status;
        }

        public static bool NoSuchFeature(int status)
        {
            return status == 210018;
        }

        public static bool NotACommuterFeature(int status)
        {
            return 210076 == status;

        }
    }
}
