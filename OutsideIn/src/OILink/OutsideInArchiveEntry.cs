/*
 * One archive entry's path, folder flag, size, timestamp and index.
 */
using System;

namespace OILink
{
    public interface OutsideInArchiveEntry
    {
        string getPath();

        bool isFolder();

        uint getSize();

        DateTime getDateTime();

        int getIndex();
    }
}
