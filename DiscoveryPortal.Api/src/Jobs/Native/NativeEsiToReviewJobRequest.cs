using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Api.Controllers;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.TimeZones;
using DiscoveryPortal.Jobs.Review.Configuration;
using DiscoveryPortal.LoadFile;

namespace DiscoveryPortal.Api.Jobs.Native;

/// <summary>
/// Responsible for deserializing the API request.
/// </summary>
public sealed record NativeEsiToReviewJobRequest
{
    #region " Accessors "

    /// <summary>
    /// Flags if this data set contains a dat file.
    /// </summary>
    public bool HasDatFile { get; init; }

    /// <summary>
    /// Flags if this data set contains an image load file.
    /// </summary>
    public bool HasImageLoadFile { get; init; }

    #endregion

    #region " Public Methods "

    /// <summary>
    /// Converts a JobRequest to a SelfServiceLoadFileToReviewUploadConfiguration.
    /// </summary>
    /// <param name="timeZoneManager"> Used to get the time zone ranges. </param>
    /// <param name="datFilePath"> The dat file path. </param>
    /// <param name="imageLoadFilePath"> The image load file path. </param>
    /// <returns> The SelfServiceLoadFileToReviewUploadConfiguration created. </returns>
    public SelfServiceLoadFileToReviewUploadConfiguration ToSelfServiceApi(TimeZoneManager timeZoneManager, string datFilePath, string imageLoadFilePath)
    {
        // Null mapping and review field lists become empty lists, so later consumers can enumerate
        // them without null checks. Only fields flagged IsCustomField are kept. For example, three
        // review fields with one custom field pass just that one field on.
        DatToReviewFieldMappingConfiguration fieldMappingConfiguration = new DatToReviewFieldMappingConfiguration
        {
            DatFileDateFormat = DatFileDateFormat,
            DatFileEncoding = DatFileEncoding,
            Delimiters = Delimiters,
            FieldMappingList = FieldMappingList ?? new List<DatToReviewFieldMapping>(),
            HasDatFile = HasDatFile,
            HasImageLoadFile = HasImageLoadFile,
            KeyFieldName = KeyFieldName,
            IsOverlay = IsOverlay,
            CustomReviewFieldList = ReviewFieldList?.Where(f => f.IsCustomField).ToList() ?? new List<ReviewMappingField>(),
            TotalFileCount = TotalFileCount,
            DatFilePath = datFilePath,
            ImageLoadFilePath = imageLoadFilePath,
            NativeFileDatField = NativeFileDatField,
            TextFileDatField = TextFileDatField
        };

        // The self-service configuration uses the same file-group conversion as the native one. It
        // adds the field mapping and has no PST groups, custodian or password file.
        return new SelfServiceLoadFileToReviewUploadConfiguration
        {
            Project = Project.ToApi(),
            Notes = Notes,
            UploadName = UploadName,
            NativeGroups = CreateFileGroupList(),
            TimeZone = timeZoneManager.GetTimeZoneFromId(TimeZone),
            UploadType = UploadType,
            FieldMappingConfiguration = fieldMappingConfiguration
        };
    }

    #endregion

    #region " Private Methods "

    /// <summary>
    /// Builds one FileGroup per request group, keeping the order of the request.
    /// </summary>
    private IReadOnlyCollection<FileGroup> CreateFileGroupList()
    {
        List<FileGroup> fileGroups = new List<FileGroup>();
        // FileGroups has no null fallback, unlike FieldMappingList, so a request that omits it
        // throws here. All three conversions reach this loop or an equivalent one.
        foreach (ApiFileGroup g in FileGroups)
        {
            // A null or empty group name becomes FileGroupName.None instead of an empty name. Any
            // other string is converted as it stands.
            FileGroupName groupName = string.IsNullOrEmpty(g.Name) ? FileGroupName.None : g.Name;
            // ToList makes the list now, so the FileGroup holds a fixed list and not a deferred
            // query over the request.
            IReadOnlyCollection<NativeFile> files = g.Files.Select(f => new NativeFile(f)).ToList();
            fileGroups.Add(new FileGroup(groupName, g.Path, files));
        }

        // An empty FileGroups gives an empty collection, not null.
        return fileGroups;
    }

    /// <summary>
    /// Builds one PstGroup per requested PST, keeping the order of the request.
    /// </summary>
    private IReadOnlyCollection<PstGroup> CreatePstGroupList()
    {
        List<PstGroup> pstGroups = new List<PstGroup>();
        // Psts has no null fallback either. ToNativeApi builds both file groups and PST groups, so
        // a native request must send both collections, even if one of them is empty.
        foreach (ApiPstGroup g in Psts)
        {
            // Uses the same naming rule as file groups, so unnamed PST groups and unnamed file
            // groups both map to None.
            FileGroupName groupName = string.IsNullOrEmpty(g.Name) ? FileGroupName.None : g.Name;
            // Path is wrapped as a directory and File as a single file. FolderIds are passed
            // through without checks.
            pstGroups.Add(new PstGroup(groupName, new NativeDirectory(g.Path), new NativeFile(g.File), g.FolderIds));
        }

        // An empty Psts gives an empty collection, not null.
        return pstGroups;
    }

    #endregion

    /// <summary>
    /// Converts a JobRequest to a LoadFileToReviewUploadConfiguration.
    /// </summary>
    /// <param name="timeZoneManager"> Used to get the time zone ranges. </param>
    /// <returns> The LoadFileToReviewUploadConfiguration created. </returns>
    public LoadFileToReviewUploadConfiguration ToLoadFileApi(TimeZoneManager timeZoneManager)
    {
        return new LoadFileToReviewUploadConfiguration
        {
            Project = Project.ToApi(),
            Notes = Notes,
            UploadName = UploadName,
            NativeGroups = FileGroups.Select(f => new DirectoryGroup(new DirectoryPath(f.Files.First()).Name, f.Files.Select(e => new NativeDirectory(e)).ToList())).ToList(),
            TimeZone = timeZoneManager.GetTimeZoneFromId(TimeZone),
            UploadType = UploadType,
        };
    }

    /// <summary>
    /// Converts a JobRequest to a NativeToReviewUploadConfiguration.
    /// </summary>
    /// <param name="timeZoneManager"> Used to get the time zone ranges. </param>
    /// <returns> The NativeToReviewUploadConfiguration created. </returns>
    public NativeToReviewUploadConfiguration ToNativeApi(TimeZoneManager timeZoneManager)
    {
        // Only the native configuration carries PST groups, custodian and password file.
        // PasswordFile is passed through unchanged.
        return new NativeToReviewUploadConfiguration
        {
            Project = Project.ToApi(),
            Notes = Notes,
            UploadName = UploadName,
            NativeGroups = CreateFileGroupList(),
            TimeZone =  timeZoneManager.GetTimeZoneFromId(TimeZone),
            UploadType = UploadType,
            Psts = CreatePstGroupList(),
            CustodianName = CustodianName,
            PasswordFile = PasswordFile,
        };
    }
    /// <summary>
    /// Gets the DateFormat of the dat file.
    /// </summary>
    public string DatFileDateFormat { get; init; }

    /// <summary>
    /// Gets the encoding of the dat file.
    /// </summary>
    public int DatFileEncoding { get; init; }

    /// <summary>
    /// Gets the delimiters used in the dat file.
    /// </summary>
    public DatFileDelimiters Delimiters { get; init; }

    /// <summary>
    /// Gets the list of DatToReviewFieldMappings.
    /// </summary>
    public IReadOnlyCollection<DatToReviewFieldMapping> FieldMappingList { get; init; }

    /// <summary>
    /// Gets the list of file groups to be processed.
    /// </summary>
    public IReadOnlyCollection<ApiFileGroup> FileGroups { get; init; }

    /// <summary>
    /// Gets a bool indicating if the load file is an overlay.
    /// </summary>
    public bool IsOverlay { get; init; }

    /// <summary>
    /// Gets the name of the unique key field.
    /// </summary>
    public string KeyFieldName { get; init; }

    /// <summary>
    /// Gets the name of the native file attachment field.
    /// </summary>
    public string NativeFileDatField { get; init; }

    /// <summary>
    /// Gets additional information about the upload.
    /// </summary>
    public string Notes { get; init; }

    /// <summary>
    /// Gets the project to be add the documents to.
    /// </summary>
    public ReviewProject Project { get; init; }

    /// <summary>
    /// Gets the list of psts to be acquired into the system.
    /// </summary>
    public IReadOnlyCollection<ApiPstGroup> Psts { get; init; }
    
    /// <summary>
    /// Gets the custom review fields contained in the load file.
    /// </summary>
    public IReadOnlyCollection<ReviewMappingField> ReviewFieldList { get; init; }

    /// <summary>
    /// Gets the name of the load text file attachment field.
    /// </summary>
    public string TextFileDatField { get; init; }

    /// <summary>
    /// Gets the time zone id.
    /// </summary>
    public string TimeZone { get; init; }

    /// <summary>
    /// Gets the count of the total number of files to be uploaded.
    /// </summary>
    public int TotalFileCount { get; init; }

    /// <summary>
    /// Gets the name of the upload. This will be used to create a folder for
    /// the upload items in the project to prevent filename collisions.
    /// </summary>
    public string UploadName { get; init; }

    /// <summary>
    /// The type of the upload.
    /// </summary>
    public ReviewUploadType UploadType { get; init; }

        /// <summary>
    /// Gets the custodian of the data.
    /// </summary>
    public string CustodianName { get; init; }

    /// <summary>
    /// Gets the password file on the system
    /// </summary>
    public string PasswordFile { get; init; }
}
