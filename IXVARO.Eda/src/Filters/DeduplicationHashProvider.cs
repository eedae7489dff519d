using System;
using IXVARO.Dps;
using IXVARO.EdaData.Emails;

namespace IXVARO.Eda.Filters
{
    /// <summary>
    /// Is responsible for returning the proper hash key based on
    /// a DpsDocument or a HashItem and the configuration of the
    /// deduplication options. A hash key is an amalgamation of Md5 or Sha1 hash
    /// and a custodian id if the method is custodian based.
    /// </summary>
    public static class DeduplicationHashProvider
    {
        public static string GetHashValue(string md5Hash, string sha1Hash, DeduplicationMethods method, int custodianId)
        {
            string hashItem = string.Empty;
            // Unmatched methods, and custodian methods with a blank hash, return an empty string.
            // Plain Md5 and Sha1 return the hash as given, which may be null or blank.
            if (method == DeduplicationMethods.Md5)
            {
                hashItem = md5Hash;
            }
            else if (method == DeduplicationMethods.Sha1)
            {
                hashItem = sha1Hash;
            }
            else if (method == DeduplicationMethods.Md5Custodian)
            {
                // Blank hashes are skipped so that items without a hash never share the key "|7"
                // for custodian 7 and look like duplicates.
                if (!String.IsNullOrWhiteSpace(md5Hash))
                    hashItem = md5Hash + "|" + custodianId.ToString();
            }
            else if (method == DeduplicationMethods.Sha1Custodian && !String.IsNullOrWhiteSpace(sha1Hash))
            {
                hashItem = sha1Hash + "|" + custodianId.ToString();
            }

            return hashItem;
        }

        /// <summary>
        /// Is responsible for returning the proper HashValue for a given DpsDoc
        /// </summary>
        /// <param name="item">The item used to find it's HashValue</param>
        /// <param name="isEmailDescendant">A boolean representing if item is a descendant of an email</param>
        /// <param name="custodianId">the custodian id of the item</param>
        /// <param name="deduplicationMethod">the deduplication method used for generating the hashValue</param>
        /// <returns>a hash value in the format 'HASH' or 'HASH|CUSTODIAN_ID', or an empty string if the item is not eligible for deduplication</returns>
        public static string GetHashValueToUseForDpsDoc(DpsDocument item, bool isEmailDescendant, int custodianId, DeduplicationMethods deduplicationMethod)
        {
            // The null-coalesce matters when the Md5 or Sha1 method passes a null hash straight
            // through, so the eligibility check always receives a string.
            string hashValueToUse = DeduplicationHashProvider.GetHashValue(item.Md5, item.Sha1, deduplicationMethod, custodianId) ?? String.Empty;

            // An item that fails the eligibility check yields an empty key, the same result as an
            // item with no usable hash.
            if (!DeduplicationProvider.IsEligibleForDeduplication(hashValueToUse, item.FileCat, item.OriginatorCat, item.Depth, isEmailDescendant, item.IsCompoundChild))
                return String.Empty;

            return hashValueToUse;
        }
        
        /// <summary>
        /// Is responsible for returning the proper HashValue for a given hashItem
        /// </summary>
        /// <param name="item">The item used to find it's HashValue</param>
        /// <param name="deduplicationMethod">the deduplication method used for generating the hashValue</param>
        /// <returns>a hash value in the format 'HASH' or 'HASH|CUSTODIAN_ID'</returns>
        public static string GetHashValueToUseForHashItem(HashItem item, DeduplicationMethods deduplicationMethod)
        {
            // Unlike the DpsDocument overload, no eligibility check is applied here.
            return DeduplicationHashProvider.GetHashValue(item.Md5Hash, item.Sha1Hash, deduplicationMethod, item.CustodianId) ?? string.Empty;
        }
    }
}
