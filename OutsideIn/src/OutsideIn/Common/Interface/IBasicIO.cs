/*
 * Gives positioned read and write access to an underlying file or stream. Data moves through an
 * IOILinkByteBuffer or a string. It also offers open, size and close, and returns the backing
 * FileInfo, file name or Stream.
 */
using System.IO;

namespace OutsideIn.Common.Interface
{
    public interface IBasicIO
    {
        void Open();

        bool CanRead();

        bool canWrite();

        int readAt(long position, IOILinkByteBuffer buf);

        void writeAt(long position, IOILinkByteBuffer buf);

        void writeAt(long position, string buf);

        void writeAtCurPosition(IOILinkByteBuffer buf);

        void writeAtCurPosition(string strData);

        long getSize();

        void close();

        FileInfo getUnderlyingFile();

        string getUnderlyingFileName();

        Stream getStream();
    }
}
