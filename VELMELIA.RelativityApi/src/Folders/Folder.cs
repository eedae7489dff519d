/*
 * Holds a folder as a plain settable model built from a Relativity services folder, with creator
 * and modifier converted through UserRef.
 */
using VELMELIA.RelativityApi.Common;
using Relativity.Services.Folder;

namespace VELMELIA.RelativityApi.Folders;
public class Folder
{
    public int ArtifactId { get; set; }

    public string Name { get; set; }

    public int ParentFolderId { get; set; }

    public UserRef SystemCreatedBy { get; set; }

    public DateTime SystemCreatedOn { get; set; }

    public UserRef SystemLastModifiedBy { get; set; }

    public DateTime SystemLastModifiedOn { get; set; }

    /// <summary>
    /// A null ParentFolder maps to ParentFolderId 0 rather than throwing; the other values are
    /// copied unchanged.
    /// </summary>
    internal static Folder FromRelFolder(Relativity.Services.Folder.Folder folder)
    {
        return new Folder
        {
            ArtifactId = folder.ArtifactID,
            Name = folder.Name,
            ParentFolderId = folder.ParentFolder != null ? folder.ParentFolder.ArtifactID : 0,
            SystemCreatedBy = UserRef.FromRelUserRef(folder.SystemCreatedBy),
            SystemCreatedOn = folder.SystemCreatedOn,
            SystemLastModifiedBy = UserRef.FromRelUserRef(folder.SystemLastModifiedBy),
            SystemLastModifiedOn = folder.SystemLastModifiedOn
        };
    }
}
