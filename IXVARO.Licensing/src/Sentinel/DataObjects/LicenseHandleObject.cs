/*
 * Pairs a checkout counter, starting at zero, with a login session.
 */
using com.fenrotia.licensing;

namespace IXVARO.Licensing.Sentinel.DataObjects
{
	internal class LicenseHandleObject
	{
		public int CheckOuts { get; set; } = 0;

		public LoginSession LoginSession { get; set; } = null;
	}
}
