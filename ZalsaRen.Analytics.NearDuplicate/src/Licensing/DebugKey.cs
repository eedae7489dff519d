/*
 * Key that never expires and permits loading, processing and result-set generation; its loading
 * and click methods do nothing, and it reports "DEBUG" as serial number and long.MinValue as
 * clicks remaining.
 */
using System;

namespace ZalsaRen.Analytics.NearDuplicate.Licensing
{
    internal sealed class DebugKey : IPolarisKey
    {
        public long ClicksRemaining
        {
            get { return long.MinValue; }
        }

        public DateTime ExpirationDate
        {
            get { return DateTime.MaxValue; }
        }

        public bool IsExpired
        {
            get { return false; }
        }

        public bool IsLoadingAllowed
        {
            get { return true; }
        }

        public bool IsProcessingAllowed
        {
            get { return true; }
        }

        public bool IsGeneratingResultSetsAllowed
        {
            get { return true; }
        }

        public string SerialNumber
        {
            get { return "DEBUG"; }
        }

        /// <summary>
        /// None of these methods change state, so any number of calls leaves the key as it is.
        /// </summary>
        public void BeginLoading()
        {
        }

        public void EndLoading()
        {
        }

        public void UseClick()
        {
        }
    }
}
