/*
 * Wraps another key provider and yields its unexpired keys first, then its expired ones, each
 * group in the order the wrapped provider returned them.
 */
using System;
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Licensing
{
    internal class CoalescingLicenseKeyProvider : ILicenseKeyProvider
    {
        private readonly ILicenseKeyProvider _base;

        public CoalescingLicenseKeyProvider(ILicenseKeyProvider @base)
        {
            if (@base == null)
                throw new ArgumentNullException("base");

            _base = @base;
        }

        /// <summary>
        /// Runs lazily: the wrapped provider is queried only when enumeration starts, and expired
        /// keys are held in a list until every key has been seen.
        /// </summary>
        public IEnumerable<IPolarisKey> GetKeys()
        {
            List<IPolarisKey> expiredKeys = new List<IPolarisKey>();

            foreach (IPolarisKey key in _base.GetKeys())
            {
                if (key.IsExpired)
                {
                    expiredKeys.Add(key);
                    continue;
                }

                yield return key;
            }

            foreach (IPolarisKey key in expiredKeys)
            {
                yield return key;
            }
        }
    }
}
