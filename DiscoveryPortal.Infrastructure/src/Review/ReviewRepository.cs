/*
 * Serves review data for the portal: a fixed table of project fields, the current user's cached
 * project list, and reading and writing a comma-separated field-list file. Project fields come
 * from a hard-coded table, are filtered against an exclusion set, and are kept in an instance
 * field once filled. Projects are read from the user data store under the review username taken
 * from the credential repository, and nothing here writes that entry. Save and load share one
 * header constant and a four-column row layout, so files written here read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.DalveVan.Authentication;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Infrastructure.Store;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;

namespace DiscoveryPortal.Infrastructure.Review;

internal sealed class ReviewRepository : IReviewRepository
{
    private static readonly IReadOnlyCollection<Project> EmptyProjectList = Enumerable.Empty<Project>().ToList();

    /// <summary>
    /// Matched by exact, case-sensitive name, and each of these names appears in the hard-coded
    /// table, so those entries never reach callers of GetFieldsForProject.
    /// </summary>
    private static readonly HashSet<string> ReviewFieldsToExclude = new(new[]
        { "ImageFileName", "_ImageTimeStamp", "_ImageConversionError", "_EDFolder", "_Attachments" });

    /// <summary>
    /// Written as the first row on save, and skipped on load by exact string comparison.
    /// </summary>
    private const string ReviewFieldListFileHeader = "FieldName,DisplayName,FormatType,Scope";
    private readonly AuthenticationManager authenticationManager;
    private readonly ICredentialRepository credentialManager;
    private readonly IUserDataStore dataStore;
    private readonly DalveVan.DalveVan reviewSettings;
    /// <summary>
    /// Starts empty and is filled by GetFieldsForProject on first use.
    /// </summary>
    private IReadOnlyCollection<ReviewProjectField> reviewFields = Enumerable.Empty<ReviewProjectField>().ToList();

    public ReviewRepository(
        IUserDataStore dataStore,
        AuthenticationManager authenticationManager,
        ICredentialRepository credentialManager,
        DalveVan.DalveVan review)
    {
        this.dataStore = dataStore;
        this.authenticationManager = authenticationManager;
        this.credentialManager = credentialManager;

        reviewSettings = review;
    }

    public string AuthenticationUrl => authenticationManager.AuthenticationUrl;

    public bool AddQuaroVikToLANROZOWorkflow => reviewSettings.AddQuaroVikToLANROZOWorkflow;

    /// <inheritdoc />
    public IReadOnlyCollection<ReviewProjectField> GetFieldsForProject(int projectId)
    {
        // The lookup runs only while the cache is empty; once filled, the stored list is returned
        // on every later call.
        if (reviewFields.IsEmpty())
        {
            reviewFields = LookupProjectFields(projectId)
                .Where(x => !ReviewFieldsToExclude.Contains(x.Name))
                .ToList();
        }

        return reviewFields;
    }

    /// <inheritdoc />
    public IReadOnlyCollection<ReviewFieldType> GetSavedFieldsList(string reviewFieldsFilePath)
    {
        var results = new List<ReviewFieldType>();

        // A null or empty path, a missing file and a file with no lines each log an error and
        // return the empty list.
        if (string.IsNullOrEmpty(reviewFieldsFilePath))
        {
            Log.Error("The path for reading the Review field list file is empty.");
            return results;
        }

        if (!File.Exists(reviewFieldsFilePath))
        {
            Log.Error($"The Review field list file '{reviewFieldsFilePath}' does not exist.");
            return results;
        }

        try
        {
            var lines = File.ReadAllLines(reviewFieldsFilePath);

            if (!lines.Any())
            {
                Log.Error($"The Review field list file '{reviewFieldsFilePath}' contained no data.");
                return results;
            }

            // For now we can assume this is the correct file. We will skip the header row, and then deserialize the rest
            // into our ReviewFieldTypes.
            foreach (var line in lines.Where(l => l != ReviewFieldListFileHeader))
            {
                // Split the line, and if it's not the correct length then log and continue.
                var lineSplit = line.Split(',');
                // Any line that is not exactly the header is parsed, wherever it appears. A blank
                // line splits into one part, and a value holding a comma gives five or more parts,
                // so both are logged and skipped, while "a,b,c,d" gives four parts and one field.
                if (lineSplit.Length != 4)
                {
                    Log.Warning(
                        $"Could not parse the following line from the Review field list file into a valid Review field: '{line}'. Skipping.");
                    continue;
                }

                // SaveReviewFields writes ScopeName into the fourth column, so reading it back
                // relies on GetScopeValue accepting that text.
                var field = new ReviewFieldType
                {
                    FieldName = lineSplit[0],
                    DisplayName = lineSplit[1],
                    FormatType = lineSplit[2],
                    Scope = ReviewFieldType.GetScopeValue(lineSplit[3])
                };

                results.Add(field);
            }

            // The count covers only lines that parsed; skipped lines are not included.
            Log.Info(
                $"Successfully retrieved the contents of the Review field list file '{reviewFieldsFilePath}'. File contains {results.Count} fields.");
            return results;
        }
        catch (Exception ex)
        {
            Log.Error($"Could not read the Review field list file '{reviewFieldsFilePath}'. Exception: {ex.ToLogMessage()}");
            return null;
        }
    }

    /// <inheritdoc />
    /// <remarks>Just writes out all of the object fields to the file using a comma-separated format.</remarks>
    public string SaveReviewFields(IReadOnlyCollection<ReviewFieldType> reviewFieldsList, string reviewFieldsFilePath,
        out long reviewFieldsFileSize)
    {
        // An out parameter must be assigned on every return path, so it starts at zero and stays
        // zero on any failure.
        reviewFieldsFileSize = 0;

        if (!reviewFieldsList.Any())
        {
            Log.Error("No Review fields were provided to be saved.");
            return string.Empty;
        }

        if (string.IsNullOrEmpty(reviewFieldsFilePath))
        {
            Log.Error("The file path for saving the Review field list is empty.");
            return string.Empty;
        }

        if (File.Exists(reviewFieldsFilePath))
        {
            var attributes = File.GetAttributes(reviewFieldsFilePath);
            if (attributes.HasFlag(FileAttributes.Directory))
            {
                Log.Error($"The supplied path '{reviewFieldsFilePath}' does not end with a file name.");
                return string.Empty;
            }
        }
        
        try
        {
            // The header goes first so GetSavedFieldsList can recognise and skip it.
            var fileRows = new List<string>
            {
                ReviewFieldListFileHeader
            };

            // Values are joined as they are, with no quoting; a value holding a comma yields a row
            // of more than four parts, which the loader skips.
            fileRows.AddRange(reviewFieldsList.Select(reviewField =>
                $"{reviewField.FieldName},{reviewField.DisplayName},{reviewField.FormatType},{reviewField.ScopeName}"));
            
            // WriteAllLines replaces any existing file, and the size is then read back from disk,
            // so it counts the bytes actually written, line endings included.
            File.WriteAllLines(reviewFieldsFilePath, fileRows);
            reviewFieldsFileSize = new FileInfo(reviewFieldsFilePath).Length;
            
            Log.Info($"Successfully saved the Review field list file '{reviewFieldsFilePath}'. File size: {reviewFieldsFileSize:D0} bytes.");
            // Success returns the path and every failure returns an empty string, so callers test
            // for an empty result.
            return reviewFieldsFilePath;
        }
        catch (Exception e)
        {
            Log.Error($"Exception thrown trying to write Review field list to '{reviewFieldsFilePath}'. Exception: {e.ToLogMessage()}");
            return string.Empty;
        }
    }

    public IReadOnlyCollection<Project> GetProjects()
    {
        // With no stored review credentials there is no username to key the cache by, so the
        // shared empty list is returned.
        var credential = GetCredentials();

        if (credential is null) return EmptyProjectList;

        // Entries live in the reviewUserProjects collection keyed by username, so each review user
        // has a separate cached list.
        var key = UserProjectListKey.Create(credential.Username);
        var cachedProjectList = dataStore.Read<UserProjectList>(key);

        if (cachedProjectList == null) return EmptyProjectList;

        // A stored entry with no project list is treated the same as no entry.
        return cachedProjectList.Projects ?? EmptyProjectList;
    }

    private ReviewCredentials GetCredentials()
    {
        return credentialManager.Get<ReviewCredentials>();
    }

    /// <summary>
    /// Builds a new list on each call from a fixed table of 31 entries, and the five excluded names
    /// are among them.
    /// </summary>
    private IEnumerable<ReviewProjectField> LookupProjectFields(int projectId)
    {
        // Ideally we would get these from querying the API rather than being hard-coded, but no API exists.
        return new List<ReviewProjectField>
        {
            new("DocNumber", "PriviDor DocID", 3),
            new("ImageFileName", "Image Filename", 0),
            new("TextFileName", "Text FileName", 3),
            new("NativeFileName", "Native FileName", 3),
            new("FileExt", "Native FileName Ext", 3),
            new("_familyGroupID", "Family Group ID", 3),
            new("_ImageTimeStamp", "Image created date", 2),
            new("_ImageConversionError", "Image Slip Sheeted", 1),
            new("_EDFolder", "Original Path", 3),
            new("_FileSize", "File Size", 3),
            new("_To", "To", 4),
            new("_From", "From", 4),
            new("_CC", "CC", 4),
            new("_BCC", "BCC", 4),
            new("_SentDate", "Sent Date", 2),
            new("_Subject", "Subject", 4),
            new("_Attachments", "Attachments", 0),
            new("_DeliveredDate", "Delivered Date", 2),
            new("_RevisionNumber", "Revision Number", 3),
            new("_LastSavedby", "Last Saved By", 4),
            new("_LastPrintedDate", "Last Printed Date", 2),
            new("_LastSavedDate", "Last Saved Date", 2),
            new("_CreatedDate", "Created Date", 2),
            new("_ModifiedDate", "Modified Date", 2),
            new("_Author", "Author", 4),
            new("_Computer", "Computer", 4),
            new("_UploadName", "Upload Name", 4),
            new("_DateUploaded", "Upload Date", 4),
            new("_NativeMd5Hash", "Native MD5 Hash", 0),
            new("_ConversationThreadID", "Conversation Thread ID", 0),
            new("_bOCRed", "OCRed", 1)
        };
    }

    /// <summary>
    /// Shape of the per-user cache entry read from the data store; both properties may be null in
    /// stored data.
    /// </summary>
    private sealed record UserProjectList
    {
        public IReadOnlyCollection<Project>? Projects { get; init; }
        public string? Username { get; init; }
    }

    /// <summary>
    /// Data-store key for that entry: a fixed collection name plus the username, which only Create
    /// can set because the init accessor is private.
    /// </summary>
    private sealed record UserProjectListKey : ISecureDataStoreKey
    {
        public string Collection { get; } = "reviewUserProjects";
        public string Key { get; private init; }

        public static UserProjectListKey Create(string username)
        {
            return new UserProjectListKey
            {
                Key = username
            };
        }
    }
}
