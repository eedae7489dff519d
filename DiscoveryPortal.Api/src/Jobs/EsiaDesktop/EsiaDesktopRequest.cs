using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DiscoveryPortal.Api.Jobs.Native;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.TimeZones;
using DiscoveryPortal.Jobs.EsiaDesktop;
using DiscoveryPortal.Jobs.EsiaDesktop.Configuration;

namespace DiscoveryPortal.Api.Jobs.EsiaDesktop
{
    /// <summary>
    /// UploadConfiguration encapsulating the information sent from the EsiaDesktop frontend.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling",
        Justification = "This is a simple mapping class that needs to depend on many other classes."
    )]
    public sealed record EsiaDesktopRequest
    {
        /// <summary>
        /// Document type of this upload.
        /// </summary>
        public DocumentType DocumentType;

        /// <summary>
        /// ClientId for the client associated with the upload.
        /// </summary>
        public int ClientId { get; init; }

        /// <summary>
        /// Client name for the client associated with the upload.
        /// </summary>
        public string ClientName { get; init; }

        /// <summary>
        /// Container ID for the container associated with the upload.
        /// </summary>
        public int ContainerId { get; init; }

        /// <summary>
        /// Container name for the container associated with the upload.
        /// </summary>
        public string ContainerName { get; init; }

        /// <summary>
        /// The ControlNumberSettings for this EsiaDesktopRequest.
        /// </summary>
        public ControlNumberSettings ControlNumberSettings { get; init; }

        /// <summary>
        /// The number of documents to include in this upload.
        /// </summary>
        public int DocumentCount { get; init; }

        /// <summary>
        /// The file groups to process for this upload.
        /// </summary>
        public IReadOnlyCollection<ApiFileGroup> FileGroups { get; init; }

        /// <summary>
        /// Import settings to customize this upload.
        /// </summary>
        public ImportSettings ImportSettings { get; init; }

        /// <summary>
        /// Upload notes.
        /// </summary>
        public string Notes { get; init; }

        /// <summary>
        /// Project the upload is associated with.
        /// </summary>
        public EsiaProject Project { get; init; }

        /// <summary>
        /// Project code.
        /// </summary>
        public string Project_Code { get; init; }

        /// <summary>
        /// Project description.
        /// </summary>
        public string Project_Description { get; init; }

        /// <summary>
        /// Slack channels to subscribe to this upload.
        /// </summary>
        public IReadOnlyCollection<SlackChannel> SelectedSlackChannels { get; init; }

        /// <summary>
        /// Slack users to subscribe to this upload.
        /// </summary>
        public IReadOnlyCollection<SlackUser> SelectedSlackUsers { get; init; }

        /// <summary>
        /// Time zone of the upload.
        /// </summary>
        public string TimeZone { get; init; }

        /// <summary>
        /// Name of the upload.
        /// </summary>
        public string UploadName { get; init; }

        /// <summary>
        /// Type of the upload.
        /// </summary>
        public EsiaDesktopUploadType UploadType => EsiaDesktopUploadType.FileSystem;

        /// <summary>
        /// Maps an service EsiaDesktopConfiguration.
        /// </summary>
        /// <param name="timeZoneManager">TimeZoneManager.</param>
        /// <returns>ServiceEsiaDesktopConfiguration.</returns>
        public EsiaDesktopConfiguration ToApi(TimeZoneManager timeZoneManager)
        {
            // The text form of the document type is taken from the enum name at mapping time, so
            // it always matches DocumentType.
            var configuration = new EsiaDesktopConfiguration
            {
                DocumentType = DocumentType,
                DocumentTypeInTextFormat = DocumentType.ToString(),

                // The time zone id is resolved through the manager; whatever it returns for an unknown
                // or null id is stored unchanged.
                TimeZone = timeZoneManager.GetTimeZoneFromId(TimeZone),
                UploadName = UploadName,

                Notes = Notes,
                ClientName = ClientName,
                ClientId = ClientId,
                Project = Project,
                ContainerName = ContainerName,
                ContainerId = ContainerId,
                ControlNumberSettings = ControlNumberSettings,
                ImportSettings = ImportSettings,
                DocumentCount = DocumentCount,
                // Groups are rebuilt on every call, so each call to ToApi yields fresh FileGroup and
                // NativeFile instances from the request's FileGroups.
                NativeGroups = CreateFileGroupList(),
                // Only channel names are carried over, so the configuration holds strings rather than
                // SlackChannel objects. A null SelectedSlackChannels throws here, before the users are
                // assigned.
                SelectedSlackChannels = SelectedSlackChannels.Select(channel => channel.Name).ToList(),
                // Users are passed through as the same collection reference, unlike channels, which
                // are projected into a new list.
                SelectedSlackUsers = SelectedSlackUsers
            };

            return configuration;
        }

        #region private members

        /// <summary>
        /// Converts the request's API file groups into domain FileGroup objects, keeping their
        /// order and one NativeFile per API file.
        /// </summary>
        private IReadOnlyCollection<FileGroup> CreateFileGroupList()
        {
            var groups = new List<FileGroup>();

            // FileGroups must be non-null, and so must each group's Files; an empty FileGroups
            // yields an empty list rather than an error.
            foreach (ApiFileGroup apiGroup in FileGroups)
            {
                // A null or empty group name maps to FileGroupName.None; any other value goes
                // through the explicit string conversion as is.
                var name = string.IsNullOrEmpty(apiGroup.Name) ? FileGroupName.None : (FileGroupName)apiGroup.Name;

                IReadOnlyCollection<NativeFile> files = apiGroup.Files
                   .Select(file => new NativeFile(file))
                   .ToList();

                // Every group gets the same NativeDirectory converted from an empty string; no
                // per-group directory is taken from the request.
                groups.Add(new FileGroup(name, (NativeDirectory)"", files));
            }

            return groups;
        }

        #endregion
    }
}
