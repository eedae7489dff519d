/*
 * Sorts PST file paths into three lists (valid, corrupt and in use) and derives summary flags from
 * them. Each add method ignores a path already in its own list, so no list holds a duplicate.
 * Paths are matched by exact, case-sensitive string equality, so "A.pst" and "a.pst" count as two
 * files.
 */
using System.Collections.Generic;
using System.Linq;
using Data.Wrangler.API.Interfaces.DataObjects;

namespace Data.Wrangler.API.DataObjects
{
    public class PstValidationData : IPstValidationData
    {
        public PstValidationData()
        {
            CorruptPstList = new List<string>();
            InUsePstList = new List<string>();
            ValidPstList = new List<string>();
        }

        /// <summary>
        /// Needs at least one valid path, so a fresh object with all lists empty is not all valid.
        /// For example, one valid path and one in-use path gives false.
        /// </summary>
        public bool AllValid => ValidPstList.Any() && !CorruptPstList.Any() && !InUsePstList.Any();

        public bool Corrupt => CorruptPstList.Any();

        public IList<string> CorruptPstList { get; }

        public bool InUse => InUsePstList.Any();

        public IList<string> InUsePstList { get; }

        public IList<string> ValidPstList { get; }

        /// <summary>
        /// Adding a corrupt path leaves the valid and in-use lists alone, so the same path can sit
        /// in both the corrupt and in-use lists.
        /// </summary>
        public void AddCorruptPst(string pstFilePath)
        {
            if (CorruptPstList.Contains(pstFilePath))
            {
                return;
            }

            CorruptPstList.Add(pstFilePath);
        }

        public void AddInUsePst(string pstFilePath)
        {
            if (InUsePstList.Contains(pstFilePath))
            {
                return;
            }

            InUsePstList.Add(pstFilePath);
        }

        /// <summary>
        /// A valid result overrides earlier failures. The path is pulled out of the corrupt and
        /// in-use lists, so it ends up only in the valid list. If the path is already valid, the
        /// method returns early and the removals are skipped.
        /// </summary>
        public void AddValidPst(string pstFilePath)
        {
            if (ValidPstList.Contains(pstFilePath))
            {
                return;
            }

            ValidPstList.Add(pstFilePath);

            if (CorruptPstList.Contains(pstFilePath))
            {
                CorruptPstList.Remove(pstFilePath);
            }

            if (InUsePstList.Contains(pstFilePath))
            {
                InUsePstList.Remove(pstFilePath);
            }
        }
    }
}
