/*
 * LicenseInfo exposes the capabilities of a license key through read-only properties that forward
 * to the key. UnlicensedKey is a key that reports zero clicks, an expiry of DateTime.MinValue and
 * every permission denied.
 */
using System;
namespace ZalsaRen.Analytics.NearDuplicate
{
	public class LicenseInfo
	{
		internal Licensing.IPolarisKey Key { get; private set; }
		public long ClicksRemaining { get { return Key.ClicksRemaining; } }
		public DateTime ExpirationDate { get { return Key.ExpirationDate; } }
		public bool IsExpired { get { return Key.IsExpired; } }
		public bool IsLoadingAllowed { get { return Key.IsLoadingAllowed; } }
		public bool IsProcessingAllowed { get { return Key.IsProcessingAllowed; } }
		/// <summary>
		/// Forwards to the key's IsGeneratingResultSetsAllowed even though the names differ.
		/// </summary>
		public bool IsCreatingResultSetsAllowed { get { return Key.IsGeneratingResultSetsAllowed; } }
		/// <summary>
		/// Only UnlicensedKey and DebugKey map to a LicenseType; any other key type makes this
		/// getter throw.
		/// </summary>
		public LicenseType Type
        {
			get
            {
				if (Key is UnlicensedKey) { return LicenseType.Unlicensed; }
				if (Key is Licensing.DebugKey) { return LicenseType.IxvaroTemp; }
				throw new Exception("Key type not recognized");
			}
		}
		public bool IsUnlicensed { get { return Key is UnlicensedKey; } }
		public string SerialNumber { get { return Key.SerialNumber; } }
		internal LicenseInfo(Licensing.IPolarisKey key) { Key = key; }
	}
	internal sealed class UnlicensedKey : Licensing.IPolarisKey
	{
		public long ClicksRemaining { get { return 0; } }
		public DateTime ExpirationDate { get { return DateTime.MinValue; } }
		public bool IsExpired { get { return true; } }
		public bool IsLoadingAllowed { get { return false; } }
		public bool IsProcessingAllowed { get { return false; } }
		public bool IsGeneratingResultSetsAllowed { get { return false; } }
		public string SerialNumber { get { return "Unlicensed"; } }
		/// <summary>
		/// All three operations throw InvalidOperationException, so callers must check the
		/// permission flags before calling them.
		/// </summary>
		public void BeginLoading() { throw new InvalidOperationException("License does not permit loading."); }
		public void EndLoading() { throw new InvalidOperationException("License does not permit loading."); }
		public void UseClick() { throw new InvalidOperationException("License does not permit loading."); }
	}
}
