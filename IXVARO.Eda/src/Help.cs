/*
 * Holds the help center base address as a const, so other assemblies copy the value at build time.
 */
namespace IXVARO.Eda
{
    public static class Help
    {
        public const string HelpCenterUrl = @"https://helpcenter.example/litigation/ac/eda/";
    }
}
