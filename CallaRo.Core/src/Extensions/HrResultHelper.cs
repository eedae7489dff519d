/*
 * Keeps the low 16 bits of an HRESULT, where a wrapped Win32 error code sits; for example,
 * 0x80070070 gives 0x70.
 */
namespace CallaRo.Core.Extensions
{
	internal static class HrResultHelper
	{
		internal static int Win32NativeErrorCodeFromHResult(int errorCode)
		{
			return errorCode & 0xFFFF;
		}
	}
}
