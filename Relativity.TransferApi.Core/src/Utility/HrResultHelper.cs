/*
 * Keeps the low 16 bits of an HRESULT; for example, 0x80070005 gives 5.
 */
namespace Relativity.TransferApi.Core.Utility
{
	internal static class HrResultHelper
	{
		internal static int Win32NativeErrorCodeFromHResult(int errorCode) => errorCode & 0xFFFF;
	}
}
