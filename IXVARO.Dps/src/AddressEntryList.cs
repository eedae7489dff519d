/*
 * Joins the display strings of its address entries with ';', skipping any entry that formats
 * blank; an empty list gives an empty string.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Dps
{
    public class AddressEntryList : List<AddressEntry>
    {
        public override string ToString()
        {
            if (Count > 0)
            {
                return string.Join(";", this.Select(a => a.ToString()).Where(a => !string.IsNullOrWhiteSpace(a.ToString())));
            }
            return string.Empty;
        }
    }
}
