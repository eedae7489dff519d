namespace IXVARO.Licensing.Common.Strings
{
    /// <summary>
    /// Messages of the licensing exceptions.
    /// </summary>
    internal static class Exceptions
    {
        public static string AlreadyDeactivatedException => "The license is already deactivated.";

        public static string ConnectionLostException => "The connection to the license server was lost.";

        /// <summary>
        /// Deactivation needs every license checked in first, and this message tells the user so.
        /// </summary>
        public static string LicensesInUseWhenDeactivatingException => "Licenses are in use. Check them in before deactivating.";

        public static string NoValidLicenseCodes => "No valid license codes were found.";
    }
}
