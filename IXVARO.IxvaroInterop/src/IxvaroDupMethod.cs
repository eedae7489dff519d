/*
 * Byte-backed hash choices; no member has value 0, so the default value is undefined.
 */
namespace IXVARO.IxvaroInterop
{
	public enum IxvaroDupMethod : byte
	{
		Md5 = 1,
		Sha1 = 2
	}
}
