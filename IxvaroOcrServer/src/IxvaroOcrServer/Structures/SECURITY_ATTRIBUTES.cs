/*
 * Mirrors the Win32 SECURITY_ATTRIBUTES record, with a 32-bit int for every field.
 */
namespace IxvaroOcrServer.Structures
{
    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public int lpSecurityDescriptor;
        public int bInheritHandle;
    }
}
