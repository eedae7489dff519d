/*
 * Turns an Import API field into a plain model. The artifact id, artifact type id and name are
 * copied as they are. The one FieldCategory value is spread into a boolean per category, each set
 * by an equality test against a single enum member. Identity and name have private setters, so
 * only FromRelField can fill them. The category flags have internal setters, so code in this
 * assembly can correct a flag after conversion.
 */
using kCura.Relativity.ImportAPI.Data;
using kCura.Relativity.ImportAPI.Enumeration;

namespace VELMELIA.RelativityApi.Fields;
public class Field
{
    public int FieldArtifactId { get; private set; }

    public int FieldArtifactTypeId { get; private set; }

    public string FieldName { get; private set; }

    public bool IsGeneric { get; internal set; }

    public bool IsFullText { get; internal set; }

    /// <summary>
    /// Can change after construction: FieldManagerApi.UpdateFieldMetadata overwrites it with the
    /// IsIdentifier value read back from the field manager service.
    /// </summary>
    public bool IsIdentifier { get; internal set; }

    public bool IsReflected { get; internal set; }

    public bool IsComments { get; internal set; }

    public bool IsRelational { get; internal set; }

    public bool IsProductionMarker { get; internal set; }

    public bool IsAutoCreate { get; internal set; }

    public bool IsFileSize { get; internal set; }

    public bool IsFolderName { get; internal set; }

    public bool IsFileInfo { get; internal set; }

    public bool IsParentArtifact { get; internal set; }
    public bool IsMarkupSetMarker { get; internal set; }
    public bool IsGenericSystem { get; internal set; }

    public bool IsMultiReflected { get; internal set; }

    public bool IsBatch { get; internal set; }

    /// <summary>
    /// Each flag compares field.FieldCategory with one member only. For example, a field in the
    /// Identifier category gets IsIdentifier true, and each other flag is tested against a
    /// different member.
    /// </summary>
    internal static Field FromRelField(kCura.Relativity.ImportAPI.Data.Field field)
    {
        return new Field
        {
            FieldArtifactId = field.ArtifactID,
            FieldArtifactTypeId = field.ArtifactTypeId,
            FieldName = field.Name,
            IsGeneric = field.FieldCategory == FieldCategoryEnum.Generic,
            IsFullText = field.FieldCategory == FieldCategoryEnum.FullText,
            IsIdentifier = field.FieldCategory == FieldCategoryEnum.Identifier,
            IsReflected = field.FieldCategory == FieldCategoryEnum.Reflected,
            IsComments = field.FieldCategory == FieldCategoryEnum.Comments,
            IsRelational = field.FieldCategory == FieldCategoryEnum.Relational,
            IsProductionMarker = field.FieldCategory == FieldCategoryEnum.ProductionMarker,
            IsAutoCreate = field.FieldCategory == FieldCategoryEnum.AutoCreate,
            IsFileSize = field.FieldCategory == FieldCategoryEnum.FileSize,
            IsFolderName = field.FieldCategory == FieldCategoryEnum.FolderName,
            IsFileInfo = field.FieldCategory == FieldCategoryEnum.FileInfo,
            IsParentArtifact = field.FieldCategory == FieldCategoryEnum.ParentArtifact,
            IsMarkupSetMarker = field.FieldCategory == FieldCategoryEnum.MarkupSetMarker,
            IsGenericSystem = field.FieldCategory == FieldCategoryEnum.GenericSystem,
            IsMultiReflected = field.FieldCategory == FieldCategoryEnum.MultiReflected,
            IsBatch = field.FieldCategory == FieldCategoryEnum.Batch,
        };
    }
}
