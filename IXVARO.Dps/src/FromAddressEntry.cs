/*
 * Extends a sender address with an optional proxy and formats it as 'proxy on behalf of sender',
 * unless the proxy is blank or matches the sender ignoring case.
 */
namespace IXVARO.Dps
{
    public class FromAddressEntry : AddressEntry
    {
        public AddressEntry ProxySender { get; set; }

        public new string ToString()
        {
            string user = base.ToString();
            if (ProxySender != null && !string.IsNullOrWhiteSpace(ProxySender.ToString()) && string.Compare(ProxySender.ToString(), user, true) != 0)
            {
                user = $"{ProxySender.ToString()} on behalf of {user}";
            }

            return user;
        }
    }
}
