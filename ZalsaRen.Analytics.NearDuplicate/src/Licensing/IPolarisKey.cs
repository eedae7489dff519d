/*
 * One license key: remaining clicks, expiry, serial number and which operations are allowed. Its
 * calls mark the start and end of loading and use up a click.
 */
using System;

namespace ZalsaRen.Analytics.NearDuplicate.Licensing
{
    internal interface IPolarisKey
    {
        long ClicksRemaining { get; }
        DateTime ExpirationDate { get; }
        bool IsExpired { get; }
        bool IsLoadingAllowed { get; }
        bool IsProcessingAllowed { get; }
        bool IsGeneratingResultSetsAllowed { get; }
        string SerialNumber { get; }

        void BeginLoading();

        void EndLoading();

        void UseClick();
    }
}
