using System;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// Options for creating a case. The uuid is fixed at construction.
    /// </summary>
    public class CaseCreateOptions
    {
        public CaseCreateOptions(Guid? uuid = null)
        {
            // A new random uuid is used when none is given, so two options objects built without
            // one never share an id.
            Uuid = uuid ?? Guid.NewGuid();
        }

        /// <summary>
        /// If true, apply the default set of file type search filters to the newly created case.
        /// </summary>
        public Boolean ApplyDefaultFileTypeFilters { get; set; } = true;

        public String HomeDirectory { get; set; }

        public String Name { get; set; }

        public Guid Uuid { get; }

        /// <summary>
        /// Settable Properties for a EDA Case.
        /// </summary>
        public CaseProperties Properties { get; set; } = new CaseProperties();
    }
}
