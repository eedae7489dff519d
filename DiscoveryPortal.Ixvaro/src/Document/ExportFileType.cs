/*
 * Defines the three kinds of file that an export can produce.
 */
namespace DiscoveryPortal.Ixvaro.Document
{
    public enum ExportFileType
    {
        Image,
        Native,
        Text
    }
}
