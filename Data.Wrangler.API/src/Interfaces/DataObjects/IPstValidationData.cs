/*
 * Contract for sorting PST paths into valid, corrupt and in-use lists.
 * IPstWrangler.RepairAndRevalidatePsts takes one as input.
 */
using System.Collections.Generic;

namespace Data.Wrangler.API.Interfaces.DataObjects
{
    public interface IPstValidationData
    {
        #region Public Properties

        bool AllValid { get; }

        bool Corrupt { get; }

        IList<string> CorruptPstList { get; }

        bool InUse { get; }

        IList<string> InUsePstList { get; }

        IList<string> ValidPstList { get; }

        #endregion Public Properties

        #region Public Methods

        void AddCorruptPst(string pstFilePath);

        void AddInUsePst(string pstFilePath);

        void AddValidPst(string pstFilePath);

        #endregion Public Methods
    }
}
