namespace VELMELIA.GenUtils.Encryption
{
    /// <summary>
    /// Turns a plain text into a stored text and back.
    /// </summary>
    public interface IEncryptor
    {
        string Decrypt(string textToDecrypt);

        string Encrypt(string textToEncrypt);
    }
}
