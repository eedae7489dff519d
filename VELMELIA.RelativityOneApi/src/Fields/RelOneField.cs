namespace VELMELIA.RelativityOneApi.Fields
{
    /// <summary>
    /// One workspace field as read by WorkspaceFields. FieldName can be null.
    /// </summary>
    public class RelOneField
    {
        public int FieldArtifactId { get; set; }
        public string FieldName { get; set; }
        public bool IsIdentifier { get; set; }
    }
}
