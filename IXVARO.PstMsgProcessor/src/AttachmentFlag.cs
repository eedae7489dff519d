/*
 * Bit values for an attachment's flags. Each member is a single bit, tested with bitwise AND,
 * although the enum carries no [Flags] attribute.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum AttachmentFlag : uint
    {
        /*PidTagAttachFlags property */
        InvisibleInHtml = 0x00000001,
        InvisibleInRtf = 0x00000002,
        RenderedInBody = 0x00000004 //https://svn.nps.edu/projects/pendragon/browser/SquirrelTest.trunk/code/bitpim/Backup/mapi_defs.h
    }
}
