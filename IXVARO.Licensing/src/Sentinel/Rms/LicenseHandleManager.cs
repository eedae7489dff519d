using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.Logging;

namespace IXVARO.Licensing.Sentinel.Rms
{
	/// <summary>
	/// RMS associates a "Handle" AKA (handle. AKA. handleID. AKA. licenseHandle. AKA. licHandle) with a Feature License.
	/// Each Feature License has only one handle.  There can be 1 or more Feature Licenses in use.  This class
	/// manages the collection of Handles that are associated with a specific feature license.
	/// </summary>
	/// <remarks>The inheritance from Dictionary is to provide for save/serializing this state (feature name, handle pairs/collections).</remarks>
	internal class LicenseHandleManager : Dictionary<string, List<Guid>>, IHandleManager
	{
		public void Add(string featureName, Guid handle)
		{
			Log.Trace("LicenseHandleManager.Add called with featureName {0}, handle {1}", featureName, handle);
			// The list for a feature is created on first use.
			if(!ContainsKey(featureName)) {
				Log.Trace("LicenseHandleManager dictionary did not find key that matches featureName {0} adding key to dictionary", featureName);
				Add(featureName, new List<Guid>());
			}
			Log.Trace($"{nameof(LicenseHandleManager)}.{nameof(Add)} called {nameof(GetHandleList)}");
			var handleList = GetHandleList(featureName);
			// Duplicate handles are ignored, so each handle appears at most once per feature.
			if(!handleList.Contains(handle)) {
				Log.Trace("LicenseHandleManager dictionary did not find handle that matches handle {0} adding handle to dictionary list", handle);
				handleList.Add(handle);
			}
		}

		public bool Contains(string featureName, Guid handle)
		{
			return ContainsKey(featureName) && this[featureName].Contains(handle);
		}

		public void Remove(string featureName, Guid handle)
		{
			Log.Trace("LicenseHandleManager.Remove called with featureName {0}, handle {1}", featureName, handle);
			if(!Contains(featureName, handle)) {
				Log.Trace("LicenseHandleManager Dictionary did not find a match");
				return;
			}

			var handleList = GetHandleList(featureName);
			Log.Trace("LicenseHandleManager.Remove removed handle {0}", handle);
			// An emptied list stays in the dictionary, so the feature key remains.
			handleList.Remove(handle);
		}

		public Guid GetFirst(string featureName)
		{
			Log.Trace("LicenseHandleManager.GetFirst called with featureName {0}", featureName);
			if(!ContainsKey(featureName)) {
				Log.Trace("LicenseHandleManager Dictionary did not find key that matches featureName {0}", featureName);
				// An empty Guid means no handle, both for an unknown feature and for a known one
				// whose list is empty.
				return Guid.Empty;
			}

			return this[featureName].FirstOrDefault();
		}

		public IEnumerable<Guid> GetHandles()
		{
			return Values.SelectMany(m => m);
		}

		public IDictionary<string, Guid[]> GetFeatureHandles()
		{
			// The arrays are copies, so callers cannot change the stored lists through them.
			return this.ToDictionary(k => k.Key, k => k.Value.ToArray());
		}

		#region Private methods

		private List<Guid> GetHandleList(string featureName)
		{
			Log.Trace("LicenseHandleManager.GetHandleList called with featureName {0}", featureName);
			return this[featureName];
		}

		#endregion
	}
}
