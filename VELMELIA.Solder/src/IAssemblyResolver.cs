/*
 * Lets plugin code add a directory to the resolver's probing; an index of -1 appends it.
 */
namespace VELMELIA.Solder
{
    public interface IAssemblyResolver
    {
        void AddLookupLocation(string dllPath, int index = -1);
    }
}
