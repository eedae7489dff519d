using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect.Interop
{
    /// <summary>
    /// Adds missing extended and custom fields to a IXVARO case; a field that already exists is left
    /// as it is.
    /// </summary>
    public interface IIxvaroCaseFieldManager
    {
        /// <summary>
        /// Ensures that a list of extended fields exist in Programmer Access
        /// This is normally used during case creation but may also be used during export where user-defined fields are possible
        /// If a field already exists, no action is taken
        /// If field is new, it will be added to case
        /// If the data retrieved from a record is larger that the field width in the dataset, the field will be truncated
        /// </summary>
        void EnsureExtendedFieldsExist(IEnumerable<string> extendedFields, string category = "");

        /// <summary>
        /// Ensures that a list of custom fields exist in Programmer Access
        /// This is normally used during case creation but may also be used during export where user-defined fields are possible
        /// If a field already exists, no action is taken
        /// If field is new, it will be added to case
        /// If the data retrieved from a record is larger that the field width in the dataset, the field will be truncated
        /// </summary>
        void EnsureCustomFieldsExist(IEnumerable<string> customFields, string category = "");
    }
}
