namespace IXVARO.Licensing.Common.Strings
{
    /// <summary>
    /// EMS web service roots written to the sentinelRootPath setting for each configuration mode.
    /// The maker's service addresses are not part of this code, so both point at this machine.
    /// </summary>
    internal static class EmsWebServiceUrls
    {
        public const string ProdUrl = "http://127.0.0.1/ems/";

        public const string DevUrl = "http://127.0.0.1/ems/";
    }
}
