/*
 * Returns an importer chosen by a type string, and creates blank documents to fill and push.
 */
namespace LANROZO.CommunicatorContract
{
    public interface IC9RCommunicatorFactory
    {
        IC9RCommunicator GetImporter(string importerType);

        IC9RDocument CreateEmptyDocument();
    }
}
