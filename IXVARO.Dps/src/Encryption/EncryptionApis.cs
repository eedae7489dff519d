namespace IXVARO.Dps.Encryption
{
    /// <summary>
    /// The library that removes document protection; every decryptor here works through Aspose
    /// (Word, Excel, PowerPoint) or through the document's own container format.
    /// </summary>
    public enum EncryptionApis
    {
        Aspose = 0
    }
}
