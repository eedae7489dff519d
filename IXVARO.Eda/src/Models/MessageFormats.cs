/*
 * Names ten message formats; with no explicit values Native is 0 and None is 9, so reordering
 * members changes their numbers.
 */
namespace IXVARO.Eda.Models
{
    public enum MessageFormats
    {
        Native,
        Html,
        HtmlOrMhtml,
        Mhtml,
        MsgWithFallback,
        Msg,
        NativeOrMsg,
        TextFromWebBrowser,
        TextFromMessage,
        None
    }
}
