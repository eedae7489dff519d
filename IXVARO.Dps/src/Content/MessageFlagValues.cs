namespace IXVARO.Dps.Content
{
    /// <summary>
    /// The stored DpsEmail.Importance codes (see the property).
    /// </summary>
    internal static class Importance
    {
        public const int Low = 0;
        public const int Normal = 1;
        public const int High = 2;
        public const int None = 3;
    }

    /// <summary>
    /// The stored DpsEmail.Sensitivity codes (see the property).
    /// </summary>
    internal static class Sensitivity
    {
        public const int Personal = 0;
        public const int Private = 1;
        public const int Confidential = 2;
        public const int Normal = 3;
    }
}
