// Stand-in for Chilkat.Global (Chilkat's .NET Framework library, not served by any registry):
// only UnlockBundle, which its callers run once before using the other classes. The stand-in holds
// no licence and unlocks nothing: every unlock code is refused. The classes here run the same
// either way, as Chilkat's do in its unlicensed mode.
namespace Chilkat
{
    public class Global
    {
        public string LastErrorText { get; private set; } = string.Empty;

        public bool UnlockBundle(string unlockCode)
        {
            LastErrorText = "UnlockBundle: this stand-in holds no licence; the unlock code was refused.";
            return false;
        }
    }
}
