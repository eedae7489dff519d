/*
 * Installation bitness: not installed, 32-bit or 64-bit; NotInstalled is the default.
 */
namespace IXVARO.Eda.Util
{
    public enum OutlookBitness { NotInstalled, ThirtyTwoBit, SixtyFourBit }
}
