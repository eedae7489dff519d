/*
 * One archive tree entry: its name, size, time value and whether it is a directory.
 */
namespace OILink.API
{
    public interface ITreeNode
    {
        bool isDirectory { get; }

        string name { get; }

        int size { get; }

        int time { get; }
    }
}
