/*
 * File format kinds, numbered 0 to 3. An uninitialised value reads as Ansi, not Unknown.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum FileType
    {
        Ansi,
        Unicode,
        Ost2013,
        Unknown
    }
}
