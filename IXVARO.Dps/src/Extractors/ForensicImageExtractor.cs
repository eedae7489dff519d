/*
 * Extracts items from E01 and raw forensic disk images by opening a DiscFileSystem over the image
 * and letting the matching expander pull files from it. One file system stays open across calls.
 * When the source file or the locator's volume name changes, it is replaced, the expander for that
 * provider is recreated and the base cache is flushed. Temp-directory and PST-tool settings are
 * pushed to every expander.
 */
using System;
using System.Collections.Generic;
using DiscUtils;
using IXVARO.Dps.ForensicImage;

namespace IXVARO.Dps.Extractors
{
    public class ForensicImageExtractor : ExtractorBase
    {
        #region Constructors
        #endregion

        #region Fields

        private DiscFileSystem _fileSystem;

        private Dictionary<Expanders, ForensicImageExpanderBase> _imageExpanders;

        /// <summary>
        /// Volume name of the open _fileSystem; together with FileName it decides whether that file
        /// system can be reused.
        /// </summary>
        private string _fileSystemVolume = string.Empty;

        #endregion

        #region Properties

        private Dictionary<Expanders, ForensicImageExpanderBase> ImageExpanders
        {
            get
            {
                // Built lazily on first access, so setting TempDirectory or PstIngestionTool also
                // creates both expanders.
                return _imageExpanders ?? (_imageExpanders = new Dictionary<Expanders, ForensicImageExpanderBase>
                {
                    {Expanders.E01EncaseExpander, ExpanderMappings.CreateExpander(Expanders.E01EncaseExpander, PstIngestionTool, false) as ForensicImageExpanderBase},
                    {Expanders.RawForensicImageExpander, ExpanderMappings.CreateExpander(Expanders.RawForensicImageExpander, PstIngestionTool, false) as ForensicImageExpanderBase},
                });
            }
        }

        public override string TempDirectory
        {
            get { return base.TempDirectory; }
            
            set
            {
                base.TempDirectory = value;
                foreach (var kp in ImageExpanders)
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
                foreach (var kp in ImageExpanders)
                {
                    kp.Value.PstExpanderOptions.PstIngestionTool = value;
                }
            }
        }

        #endregion

        #region Methods

        public override void Extract(string fileName, UriNavigator navigator)
        {
            ForensicImageExpanderBase expander;
            // Any provider other than the two registered image expanders is rejected before
            // anything is opened or disposed.
            if (!ImageExpanders.TryGetValue(navigator.CurrentPoint.Provider, out expander))
            { 
                throw new ArgumentNullException(string.Format("No forensic image expander registered for expander type: {0}", 
                    navigator.CurrentPoint.Provider));
            }

            // Manage lifecycle
            if (FileName != fileName || _fileSystemVolume != navigator.CurrentPoint.LocatorVolumeName)
            {
                // A new image file or a different volume invalidates the open file system, the
                // expander bound to it and every cached temp file, so all three are discarded
                // together.
                if (_fileSystem != null)
                {
                    _fileSystem.Dispose();
                    _fileSystem = null;
                    _fileSystemVolume = string.Empty;
                }

                expander.Dispose();
                // The replacement gets the current PST tool and temp directory and is stored back
                // in the map, so later calls reuse it.
                expander = ExpanderMappings.CreateExpander(navigator.CurrentPoint.Provider, PstIngestionTool, false) 
                    as ForensicImageExpanderBase;

                expander.TempDirectory = TempDirectory;
                ImageExpanders[navigator.CurrentPoint.Provider] = expander;
                FlushCache();
                FileName = fileName;
                _fileSystemVolume = navigator.CurrentPoint.LocatorVolumeName;
            }

            CacheItem cache = QueryCache(navigator);
            if (cache != null)
            {
                ExtractUsingCache(expander, cache, navigator);
            }
            else
            {
                // The file system is opened once per image and volume, then shared by every
                // extraction until the next change.
                if (_fileSystem == null)
                {
                    _fileSystem = expander.GetDiscFileSystemFromImage(fileName, navigator);
                }
                expander.ExtractFileViaFileSystem(_fileSystem, navigator);
            }
            UpdateCache(navigator);
        }

        /// <summary>
        /// Disposes the file system and every expander without clearing the references; the base
        /// Dispose calls this before flushing the cache.
        /// </summary>
        protected override void Close()
        {
            if (_fileSystem != null)
            {
                _fileSystem.Dispose();
            }
            
            foreach (ForensicImageExpanderBase expander in ImageExpanders.Values)
            {
                if (expander != null)
                {
                    expander.Dispose();
                }
            }
        }

        #endregion
    }
}
