/*
 * A threading key that is never temporary and always allows processing.
 */
using ZalsaRen.Analytics.EmailThreading.Licensing;

namespace ZalsaRen.Analytics.EmailThreading.Licensing
{
    internal class EdaKey : IThreadingKey
    {
        public bool IsTemporary
        {
            get { return false; }
        }

        public bool IsProcessingAllowed
        {
            get { return true; }
        }
    }
}
