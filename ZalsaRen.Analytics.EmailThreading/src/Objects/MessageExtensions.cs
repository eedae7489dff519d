using System.Collections.Generic;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    static class MessageExtensions
    {
        /// <summary>
        /// Gets a list of all of the conversants in a message quotation hierarchy.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static IEnumerable<NameSet> Conversants(this Message message)
        {
            // The sender comes first, then the recipients, then the conversants of the quoted
            // message, recursively. Repeated names are not removed.
            yield return message.From;
            foreach (var recipient in message.Recipients)
                yield return recipient;
            // The recursion stops at the first message with no quotation; a cycle of quotations
            // would never end.
            if (message.Quotation != null)
                foreach (var quotedRecipient in message.Quotation.Conversants())
                    yield return quotedRecipient;
        }
    }
}
