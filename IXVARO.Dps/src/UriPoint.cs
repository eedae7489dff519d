using System;
using System.Linq;
using System.IO;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Dps
{
    /// <summary>
    /// Provides the data bounding a target location within a uri expression
    /// where documents may be extracted from.
    /// </summary>
    public class UriPoint
    {
        #region Fields

        private string _compositeFolderPart;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the zero-based index indicating the level within the composite uri exression that
        /// this uri point resides.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the name display format of the uri object.
        /// </summary>
        public string CompositeName { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Expanders"/> type of the uri point.
        /// </summary>
        public Expanders Provider { get; set; }

        /// <summary>
        /// Gets the uri locator string which is the URI/Path less any scheme/type parts.
        /// </summary>
        public string Locator { get; private set; }

        /// <summary>
        /// Gets the partition/volume name inside the uri point.
        /// </summary>
        public string LocatorVolumeName { get; private set; }

        /// <summary>
        /// Gets or sets the output file.
        /// </summary>
        public string OutputFile { get; set; }

        /// <summary>
        /// Gets or sets the working temp file table that may be used for 
        /// temporary storage.
        /// </summary>
        public string TempFile { get; set; }

        /// <summary>
        /// Gets or sets the password that may be used to decrypt the object that belongs to this point.
        /// </summary>
        public string Password { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether the object retrieved from the location of 
        /// this point has been decrypted.
        /// </summary>
        public bool IsDecrypted { get; set; }

        /// <summary>
        /// Gets or sets the LastMod Date of the Item.
        /// </summary>
        public DateTime LastMod { get; set; }

        /// <summary>
        /// Property for Created date of the Item
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Indicates the source from which the document date metadata (Created/LastMod/LastAccessed) was sourced
        /// </summary>
        public DocDateSource DateSource { get; set; }

        /// <summary>
        /// Gets or sets the LastAccessed Date of the Item.
        /// </summary>
        public DateTime LastAccessed { get; set; }

        /// <summary>
        /// Provides a place for storing additional information that is usefull when
        /// digging in debugger.
        /// </summary>
        public string AdditionalData { get; set; }

        /// <summary>
        /// Gets or sets the offset at which layer-specific extraction should resume if DPS
        /// is restarted after an interrupt.
        /// </summary>
        public int ResumeAtOffset { get; set; }

        /// <summary>
        /// Gets the path information composed from this object's <see cref="CompositeName"/>.
        /// If it can be determined, the actual first folder path of this expander is solely returned. No
        /// filename information is included. This will be accurate in both MWVP and DPS situations.
        /// </summary>
        public string CompositeFolderPart
        {
            // Computed on first read and then cached. Changing CompositeName later does not update
            // this value.
            get
            {
                if (_compositeFolderPart == null)
                {
                    _compositeFolderPart = CompositeName.GetDirectoryNameSafe();
                }

                return _compositeFolderPart;
            }
        }

        #endregion

        /// <summary>
        /// Password defaults to an empty string, so points without one never hold null.
        /// </summary>
        public UriPoint(Expanders provider, int index, string locator)
        {
            LocatorVolumeName = string.Empty;

            this.Password = "";
            this.Index = index;

            this.Provider = provider;

            // A null locator is treated as empty, so the IndexOf calls in ParseLocator do not
            // throw.
            ParseLocator(locator ?? string.Empty, provider);
        }

        /// <summary>
        /// The volume prefix is removed before the password is looked for, so the password check
        /// sees only the rest of the locator.
        /// </summary>
        private void ParseLocator(string locator, Expanders provider)
        {
            //Check here if provider is forensic image if so take out the partition or volume name:
            //For example in this place:-
            //"ewf://partition_name:\\<path>\1_5m.zip";
            //"partition_name:\\"  this part is to be removed and goes to LocatorVolumeName.
            if (provider.IsForensicImage() && locator.IndexOf(":\\\\") > 0)
            {
                // Splits only at the first separator. For example, p1:\\docs\a.zip gives volume
                // "p1" and locator docs\a.zip.
                string[] vLocator = locator.Split(new string[] { ":\\\\" }, 2, StringSplitOptions.None);
                LocatorVolumeName = vLocator[0];
                locator = vLocator[1];
            }

            if (provider.SupportsUriPasswords() && locator.IndexOf("\u000B") > 0)
            {
                string[] loc = locator.Split(new string[] { "\u000B" }, 2, StringSplitOptions.None);
                Password = loc[0];
                locator = loc[1];
            }

            Locator = locator;
        }
    }
}
