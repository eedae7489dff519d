namespace IXVARO.Dps.Compound
{
    /// <summary>
    ///     Different methods for embedded files used in tihis C# project
    /// </summary>
    public enum EmbeddingMethods
    {
        /// <summary>
        /// Members carry no explicit values, so reordering changes their numbers.
        /// </summary>
        None,
        BiffStorage,
        VisioStorage,
        ExcelBiffStorage,
        Package,
        Acrobat,
        PackageStream,
        Ole10Package,
        OutlookFileAttach,
        MailMessageAttachment,
        ContentsStream,
        SnapShot,
        Ole10Native
    }
}
