/*
 * Makes sure custodians exist in the case, creating each missing one and caching known names
 * case-insensitively through lower-cased keys. The cache is loaded lazily from the full custodian
 * list on the first lookup. It is reloaded only when a create reports a duplicate name, as happens
 * when another creator got there first.
 */
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.IxvaroInterop.Custodians;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroCustodianManager : IIxvaroCustodianManager
    {
        private readonly IIxvaroCaseCustodianManager _ixvaroCaseCustodianManager;
        /// <summary>
        /// Lower-cased custodian names; null until the first lookup loads it.
        /// </summary>
        private HashSet<string> _custodianCache;

        public IxvaroCustodianManager(IIxvaroCaseCustodianManager ixvaroCaseCustodianManager)
        {
            _ixvaroCaseCustodianManager = ixvaroCaseCustodianManager;
        }

        public string GetIxvaroCustodianName(string custodianName)
        {
            EnsureCacheLoaded();

            // Matching is case-insensitive and the name is returned exactly as passed, e.g. a
            // request for Sales when sales exists returns Sales and creates nothing.
            if (_custodianCache.Contains(custodianName.ToLower()))
            {
                return custodianName;
            }

            try
            {
                // The name is cached only after the create succeeds; a duplicate-name failure
                // instead refreshes the whole cache below.
                _ixvaroCaseCustodianManager.CreateCustodian(custodianName);
                _custodianCache.Add(custodianName.ToLower());
            }
            catch (IxvaroInterop.DuplicateNameException)
            {
                //This is a possible situation of having multiple agents creating the same custodian in a short timespan when 
                //the custodian has just been created.
                EnsureCacheLoaded(forceReload: true);
                if (!_custodianCache.Contains(custodianName.ToLower()))
                {
                    throw new KeyNotFoundException(
                        custodianName); //the export error TranslateException checks for KeyNotFoundException
                }
            }

            return custodianName;
        }

        private void EnsureCacheLoaded(bool forceReload = false)
        {
            if (_custodianCache != null && !forceReload)
            {
                return;
            }

            _custodianCache = _ixvaroCaseCustodianManager.GetAllCustodians()
                .Select(x => x.Name.ToLower())
                .ToHashSet();
        }
    }
}
