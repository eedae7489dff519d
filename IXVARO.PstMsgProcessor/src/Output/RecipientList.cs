/*
 * A recipient list that prints itself as a count line followed by numbered entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXVARO.PstMsgProcessor.Output
{
    public class RecipientList : List<Recipient>
    {
        public bool IsEmpty => !this.Any();
        public bool PrintProperties { get; set; }

        public override string ToString()
        {
            // An empty list prints as an empty string, with no count line.
            if (Count == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            // One entry gives "1 entry:"; any other count uses the plural, as in "3 entries:".
            sb.AppendLine(Count == 1
                ? "1 entry:"
                : $"{Count} entries:");

            int j = 1;

            foreach (Recipient r in this)
            {
                // This sets each recipient's own flag, and the flag stays set after printing.
                r.PrintProperties = PrintProperties;

                sb.AppendLine($"#{j}:");
                sb.AppendLine(r.ToString());
                j++;
            }

            return sb.ToString();
        }
    }
}
