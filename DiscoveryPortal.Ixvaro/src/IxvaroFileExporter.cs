/*
 * Holds an exporter type whose parameterless Export method performs no work.
 */
namespace DiscoveryPortal.Ixvaro
{
    public class IxvaroFileExporter
    {
        public void Export() { }
    }
}
