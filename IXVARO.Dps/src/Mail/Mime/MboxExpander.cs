using IxvaroMime = IxvaroMimeStoreExpander;

namespace IXVARO.Dps.Mail.Mime
{
    /// <summary>
    /// Expands MBOX files. While it functions very similarly to MimeFileExpander, MBOX formatting mandates some
    /// changes be made to the file stream before expanding each individual message; therefore this class is not
    /// just MimeFileExpander.
    /// </summary>
    public class MboxExpander : MimeStoreExpanderBase
    {
        /// <summary>
        /// Has a null parent.
        /// </summary>
        public MboxExpander() : base(IxvaroMime.IxvaroMimeStoreExpanderType.MboxExpander)
        {
        }
    }
}
