/*
 * Whether the exporter runs locally or remotely.
 */
namespace OILink
{
    public enum ExporterType
    {
        Local,
        Remote
    }
}
