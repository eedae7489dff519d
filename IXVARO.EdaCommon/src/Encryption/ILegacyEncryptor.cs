namespace IXVARO.EdaCommon.Encryption;

/// <summary>
/// Writes a value with one named scheme instead of the default one.
/// </summary>
public interface ILegacyEncryptor
{
	string EncryptUsingEda(string textToEncrypt);

	string EncryptUsingLegacyIxvaro(string textToEncrypt);
}
