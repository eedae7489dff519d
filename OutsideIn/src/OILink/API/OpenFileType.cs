namespace OILink.API
{
    /// <summary>
    /// The kind of file requested through IOILinkCallback.OpenFile.
    /// </summary>
    public enum OpenFileType
    {
        Invalid = 0,
        Input = 1,
        Template = 2,
        Other = 3,
        Path = 4
    }
}
