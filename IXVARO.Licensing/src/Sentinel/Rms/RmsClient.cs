/*
 * Thin adapter over the injected IRmsCore, holding no other state: CreateProof revokes by
 * permission ticket on the given license server and returns the proof string, and
 * GetLicenseFilePath forwards the server unchanged.
 */
using com.fenrotia.licensing;
using VELMELIA.Logging;
using IXVARO.Licensing.Sentinel.DataObjects.Info;
using IXVARO.Licensing.Sentinel.Rms.Licenses;
using IXVARO.Licensing.Services.Deactivation;

namespace IXVARO.Licensing.Sentinel.Rms
{
	internal class RmsClient : IRmsClient
	{
		private readonly IRmsCore RmsCore;
		public RmsClient(IRmsCore rmsCore)
		{
			RmsCore = rmsCore;
		}

		public string CreateProof(string licenseServer, PermissionTicket permissionTicket)
		{
			Log.Trace("Calling RmsClient.CreateProof().");
			Log.Trace("RmsClient.CreateProof() calling RmsCore.RevokeByPermissionTicket().");
			// The proof text comes back through the out parameter of the revocation call and is
			// returned as is.
			RmsCore.RevokeByPermissionTicket(licenseServer, permissionTicket, out string proof);
			return proof;
		}

		public string GetLicenseFilePath(string licenseServer)
		{
			return RmsCore.GetLicenseFilePath(licenseServer);
		}
	}
}
