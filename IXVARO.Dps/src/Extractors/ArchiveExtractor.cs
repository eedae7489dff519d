using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.Logging;

namespace IXVARO.Dps.Extractors
{
    public class ArchiveExtractor : ExtractorBase
    {
        #region Fields

        #endregion

        #region Properties

        private Dictionary<Expanders, ExpanderBase> _archiveExpanders;

        private Dictionary<Expanders, ExpanderBase> ArchiveExpanders
        {
            get
            {
                return _archiveExpanders ??
                       (_archiveExpanders = new Dictionary<Expanders, ExpanderBase>
                                                {
                                                    {
                                                        Expanders.Bz2Expander,
                                                        ExpanderMappings.CreateExpander(Expanders.Bz2Expander,
                                                                                        PstIngestionTool, false)
                                                        },
                                                    {
                                                        Expanders.GzExpander,
                                                        ExpanderMappings.CreateExpander(Expanders.GzExpander,
                                                                                        PstIngestionTool, false)
                                                        },
                                                    {
                                                        Expanders.RarExpander,
                                                        ExpanderMappings.CreateExpander(Expanders.RarExpander,
                                                                                        PstIngestionTool, false)
                                                        },
                                                    {
                                                        Expanders.PkExpander,
                                                        ExpanderMappings.CreateExpander(Expanders.PkExpander,
                                                                                        PstIngestionTool, false)
                                                        },
                                                    {
                                                        Expanders.SevenZipExpander,
                                                        ExpanderMappings.CreateExpander(
                                                            Expanders.SevenZipExpander, PstIngestionTool, false)
                                                        },
                                                    {
                                                        Expanders.TarBzExpander,
                                                        ExpanderMappings.CreateExpander(Expanders.TarBzExpander,
                                                                                        PstIngestionTool, false)
                                                        },
                                                    {
                                                        Expanders.TarExpander,
                                                        ExpanderMappings.CreateExpander(Expanders.TarExpander,
                                                                                        PstIngestionTool, false)
                                                        },
                                                    {
                                                        Expanders.TarGzExpander,
                                                        ExpanderMappings.CreateExpander(Expanders.TarGzExpander,
                                                                                        PstIngestionTool, false)
                                                        },
                                                    {
                                                        Expanders.TarZExpander,
                                                        ExpanderMappings.CreateExpander(Expanders.TarZExpander,
                                                                                        PstIngestionTool, false)
                                                        },
                                                    {
                                                        Expanders.ZExpander,
                                                        ExpanderMappings.CreateExpander(Expanders.ZExpander,
                                                                                        PstIngestionTool, false)
                                                        },
#if !NO_NATIVE_DLL
                                                    {
                                                        Expanders.PdfPortfolioExpander,
                                                        ExpanderMappings.CreateExpander(Expanders.PdfPortfolioExpander,
                                                                                        PstIngestionTool, false)
                                                        },
#endif
                                                });
            }
        }

        public override string TempDirectory
        {
            get { return base.TempDirectory; }

            set
            {
                base.TempDirectory = value;
                foreach (KeyValuePair<Expanders, ExpanderBase> kp in ArchiveExpanders)
                {
                    kp.Value.TempDirectory = value;
                }
            }
        }

        public override PstIngestionTools PstIngestionTool
        {
            get { return base.PstIngestionTool; }

            set
            {
                base.PstIngestionTool = value;
                foreach (KeyValuePair<Expanders, ExpanderBase> kp in ArchiveExpanders)
                {
                    kp.Value.PstExpanderOptions.PstIngestionTool = value;
                }
            }
        }

        #endregion

        #region Methods

        public override void Extract(string fileName, UriNavigator navigator)
        {
            Extract(fileName, navigator, Passwords?.ToArray());
        }

        public virtual void Extract(string fileName, UriNavigator navigator, string[] passwords)
        {
            if (fileName != FileName)
            {
                FlushCache();
                FileName = fileName;
            }

            CacheItem cache = QueryCache(navigator);
            if (cache != null)
            {
                ExtractUsingCache(ArchiveExpanders.First().Value, cache, navigator);
            }
            else
            {
                ExpanderBase expander;
                if (ArchiveExpanders.TryGetValue(navigator.CurrentPoint.Provider, out expander))
                {
                    expander.DecryptionProvider = new Decryption.DecryptionProvider() { Passwords = passwords };
                    expander.ExtractFile(fileName, null, navigator);
                }
                else
                {
                    throw new ArgumentNullException(string.Format("No archive expander registered for expander type: {0}",
                                                                  navigator.CurrentPoint.Provider));
                }
            }

            UpdateCache(navigator);
        }

        protected override void Close()
        {
            _archiveExpanders = null;
        }

        #endregion
    }
}
