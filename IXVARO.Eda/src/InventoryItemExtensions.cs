using VELMELIA.GenUtils.Extensions;
using IXVARO.Eda.Models;
using IXVARO.Eda.Util;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaRepository;
using System;
using System.Linq;

namespace IXVARO.Eda
{
    /// <summary>
    /// Defines Extension Methods to the Repository.Inventory Data Object.
    /// </summary>
    public static class InventoryItemExtensions
    {
        /// <summary>
        /// Takes the part after the last '?', keeps its directory, and unescapes it. An empty or
        /// null name, or one with no '?', yields an empty string.
        /// </summary>
        public static string ContainerPathFromCompositeName(string compositeName)
        {
            var path = String.Empty;

            if (!String.IsNullOrEmpty(compositeName) && compositeName.Contains('?'))
            {
                path = compositeName.Split('?').Last().GetDirectoryNameSafe();
                path = Dps.UriNavigator.UnescapeCompositePart(path);
            }

            return path;
        }

        #region Public Methods

        public static String GetContainerPath(this InventoryItem item)
        {
            return ContainerPathFromCompositeName(item.CompositeName);
        }

        /// <summary>
        /// If the full path has been set in the current model then return the full path
        /// otherwise retrieve the full path from the database, then return it.
        /// </summary>
        /// <returns></returns>
        public static String GetFullPath(this InventoryItem item, IEdaCase edaCase)
        {
            // Loads the path lazily and caches it on the item, so later calls skip the database.
            if (String.IsNullOrEmpty(item.FullPath))
            {
                var dirEntry = edaCase.DirectoryEntryModel.GetDirectoryEntry(item.DirectoryId);
                item.SetFullPath(dirEntry.Path);
            }

            return item.FullPath;
        }

        /// <summary>
        /// Determines whether [is family member].
        /// </summary>
        public static bool IsFamilyMember(this InventoryItem item)
        {
            bool retVal = false;

            // A top-level mail store is never a family member, even when it has children.
            if (FileCats.IsMailStore(item.FileCat) && item.Lvl == 0)
                return false;

            // Items with children count as family members before the parent category is checked.
            if (item.HasChildren)
                return true;

            // Forensic Images
            if (FileCats.IsForensicImage(item.ParentCat))
                return false;

            // Archives
            if (FileCats.IsArchive(item.ParentCat))
                return true;

            // else.
            // Emails PSTs (thread-based emails included.
            // 1. should be part of a family (vs Standalone)
            // 2. is an attachment to an email (exccept for special cases)
            // 3. is an exception of a type that lends itself to a 'family'

            if (item.Lvl > 0)
            {
                // Emails are judged by FamilyPid, and other items by Pid; a nested item is a
                // member when it is not its own root.
                if (FileCats.IsEmail(item.FileCat))
                    retVal = (item.FamilyPid != item.Id);
                else
                    retVal = (item.Pid != item.Id);
            }

            return retVal;

        }
        #endregion
    }
    
}
