/*
 * Holds one activation ID together with its product key and a revocation flag.
 */
namespace IXVARO.Licensing.Entities
{
    internal class ActivationIdDetail
    {
        public ActivationIdDetail()
        {
        }

        /// <summary>
        /// isRevoked defaults to false, so omitting it records an active ID.
        /// </summary>
        public ActivationIdDetail(string aid, string productKey, bool isRevoked = false)
        {
            AID = aid;
            ProductKey = productKey;
            IsRevoked = isRevoked;
        }

        public string AID { get; set; }
        public bool IsRevoked { get; set; }
        public string ProductKey { get; set; }
    }
}
