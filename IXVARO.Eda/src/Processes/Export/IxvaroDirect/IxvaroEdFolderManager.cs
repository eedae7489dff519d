/*
 * Returns the folder for a name from a lowercased-name cache of every folder that the case-level
 * manager reports, loaded on the first lookup. An unknown name is created through that manager and
 * added to the cache. If creation reports a duplicate name, the whole cache is rebuilt from the
 * manager and the lookup is tried again. If the name is still absent after the rebuild, a
 * KeyNotFoundException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.EdFolders;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    public class IxvaroEdFolderManager : IIxvaroEdFolderManager
    {
        private readonly IIxvaroCaseEdFolderManager _ixvaroCaseEdFolderManager;
        /// <summary>
        /// Null until the first lookup. Keys are lowercased names, so "Docs\" and "DOCS\" share one
        /// entry.
        /// </summary>
        private Dictionary<string, EdFolder> _edFolders;

        public IxvaroEdFolderManager(IIxvaroCaseEdFolderManager ixvaroCaseEdFolderManager)
        {
            _ixvaroCaseEdFolderManager = ixvaroCaseEdFolderManager;
        }

        public EdFolder GetEdFolder(string folderName)
        {
            EnsureCacheLoaded();

            folderName = folderName.StripBackslash().AddBackslash();
            EdFolder edFolder;
            // Lowercasing only the key keeps the caller's casing in the name passed to
            // CreateEdFolder.
            var key = folderName.ToLower();
            if (_edFolders.ContainsKey(key))
            {
                edFolder = _edFolders[key];
            }
            else
            {
                try
                {
                    edFolder = _ixvaroCaseEdFolderManager.CreateEdFolder(folderName);
                    _edFolders.Add(key, edFolder);
                }
                catch (DuplicateNameException)
                {
                    // Reload the cache and retrieve the desired folder.
                    EnsureCacheLoaded(true);

                    if(!_edFolders.ContainsKey(key))
                    {
                        throw new KeyNotFoundException(key);
                    }

                    edFolder = _edFolders[key];
                }
            }

            return edFolder;
        }

        private void EnsureCacheLoaded(bool forceReload = false)
        {
            if (_edFolders != null && !forceReload)
            {
                return;
            }

            // ToDictionary throws ArgumentException if two folder names differ only in case, since
            // both map to one key.
            _edFolders = _ixvaroCaseEdFolderManager.GetAllEdFolders().ToDictionary(x => x.Name.ToLower(), x => x);
        }
    }
}
