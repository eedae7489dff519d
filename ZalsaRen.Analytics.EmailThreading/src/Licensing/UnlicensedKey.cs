/*
 * A threading key that is never temporary and never allows processing.
 */
using ZalsaRen.Analytics.EmailThreading.Licensing;

namespace ZalsaRen.Analytics.EmailThreading.Licensing
{
    internal class UnlicensedKey : IThreadingKey
    {
        public bool IsTemporary
        {
            get { return false; }
        }

        public bool IsProcessingAllowed
        {
            get { return false; }
        }
    }
}
