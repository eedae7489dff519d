/*
 * Groups one challenge string with its classic, subscription and local undock responses; the
 * constructor is the only place these values are assigned.
 */
namespace IXVARO.Ixtetor.Licensing.Clients.SuperPro.ChallengeResponse
{
    internal class Pair
    {
        /// <summary>
        /// Parameter order is classic, subscription, local undock, unlike the property order below,
        /// so positional callers must follow this signature.
        /// </summary>
        public Pair(string challenge, string classicResponse, string subscriptionResponse, string localUndockResponse)
        {
            Challenge = challenge;
            ClassicResponse = classicResponse;
            SubscriptionResponse = subscriptionResponse;
            LocalUndockResponse = localUndockResponse;
        }

        public string Challenge { get; private set; }

        public string ClassicResponse { get; private set; }

        public string LocalUndockResponse { get; private set; }

        public string SubscriptionResponse { get; private set; }
    }
}
