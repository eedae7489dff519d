/*
 * Project upload settings for file groups, adding custodian naming, which item kinds to collect,
 * an optional date range, an account and a connector name.
 */
using System;
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
    public sealed record CloudToReviewUploadConfiguration : ReviewProjectUploadConfiguration<FileGroup>
    {
        public custodianNamingOptions CustodianNamingOption;
        public CollectionOptions CollectionOptions;
        public DateTime? FilterStartDate;
        public DateTime? FilterEndDate;
        public M365Account EmailAccount;
        public string CloudConnectorName;
    }
}
