/*
 * Binds the shared mime-store expander base to the Dbx expander type.
 */
using IxvaroMimeStoreExpander;

namespace IXVARO.Dps.Mail.Mime
{
    public class DbxExpander : MimeStoreExpanderBase
    {
        public DbxExpander() : base(IxvaroMimeStoreExpanderType.DbxExpander) { }

    }
}
