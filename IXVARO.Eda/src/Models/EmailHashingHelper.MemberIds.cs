using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace IXVARO.Eda.Models
{
    public static partial class EmailHashingHelper
    {
        /// <summary>
        /// The hash of a roster: SHA-1 (upper-case hex) of the member ids in ascending order, joined
        /// by commas, so the same members give the same hash in any order.
        /// </summary>
        public static string GenerateMemberListHash(IEnumerable<int> memberIds)
        {
            var text = string.Join(",", memberIds.OrderBy(id => id));
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
