/*
 * Holds a single settable password string.
 */
namespace OutsideIn
{
    internal class FilePasswordData
    {
        public string password { get; set; }
    }
}
