/*
 * Carries a posted CloudExplore request and maps it onto a CloudExploreUploadConfiguration whose
 * upload type is always Native.
 */
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.TimeZones;
using DiscoveryPortal.Jobs.Review.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace DiscoveryPortal.Api.Jobs.Native
{
    public sealed record NativeToCloudExploreJobRequest
    {
        public string CaseName { get; init; }

        public IReadOnlyCollection<ApiFileGroup> FileGroups { get; init; }

        public string Notes { get; init; }

        public string TimeZone { get; init; }

        /// <summary>
        /// Resolves the time zone id through the manager and copies the notes and case name
        /// unchanged.
        /// </summary>
        public CloudExploreUploadConfiguration ToApi(TimeZoneManager timeZoneManager)
        {
            return new CloudExploreUploadConfiguration()
            {
                Notes = Notes,
                NativeGroups = CreateFileGroupList(),
                CaseName = CaseName,
                TimeZone = timeZoneManager.GetTimeZoneFromId(TimeZone),
                UploadType = ReviewUploadType.Native
            };
        }

        /// <summary>
        /// Builds one domain FileGroup per posted group, in input order. A null FileGroups or Files
        /// throws, and the controller's catch turns that into a 400.
        /// </summary>
        private IReadOnlyCollection<FileGroup> CreateFileGroupList()
        {
            var fileGroupList = new List<FileGroup>();

            foreach (ApiFileGroup group in FileGroups)
            {
                // A null or empty name becomes FileGroupName.None instead of being converted.
                FileGroupName groupName = string.IsNullOrEmpty(group.Name) ? FileGroupName.None : (FileGroupName)group.Name;
                IReadOnlyCollection<NativeFile> files = group.Files.Select(f => new NativeFile(f)).ToList();
                fileGroupList.Add(new FileGroup(groupName, (NativeDirectory)group.Path, files));
            }

            return fileGroupList;
        }
    }
}
