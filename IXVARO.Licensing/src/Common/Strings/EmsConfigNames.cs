namespace IXVARO.Licensing.Common.Strings
{
    /// <summary>
    /// appSettings keys read by the EMS client.
    /// </summary>
    internal static class EmsConfigNames
    {
        public const string SentinelRoot = "sentinelRootPath";
    }
}
