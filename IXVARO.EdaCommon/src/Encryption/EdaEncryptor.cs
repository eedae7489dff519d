/*
 * Implements IEncryptor by passing every call to one static WindowsAesEncryptor shared by all
 * EdaEncryptor instances.
 */
namespace IXVARO.EdaCommon.Encryption;

using VELMELIA.GenUtils.Encryption;


public class EdaEncryptor : IEncryptor
{
	private static readonly IEncryptor WindowsAesEncryptor = new WindowsAesEncryptor();

	public string Decrypt(string textToDecrypt)
	{
		return WindowsAesEncryptor.Decrypt(textToDecrypt);
	}

	public string Encrypt(string textToEncrypt)
	{
		return WindowsAesEncryptor.Encrypt(textToEncrypt);
	}
}
