using System;
using System.Collections;
using System.IO;

namespace Norbenor.Transfer
{
    /// <summary>
    /// FileLocation class represents the set of files to be uploaded expressed as source and destination path pairs.
    /// Single FileLocation object may hold more than one source and destination path pairs.
    /// </summary>
    public class FileLocation
    {
        /// <summary>
        /// Each entry is a PathPair; whether destinations are valid depends on _isValidPairs.
        /// </summary>
        internal ArrayList paths = new ArrayList();
        private String _tempFile;
        private bool _isValidPairs = true;

        /// <summary>
        /// This property indicates if all the file paths that have been provided are in valid state.
        /// This property returns false if a file path without destination path is provided.
        /// </summary>
        public bool IsValidPairs
        {
            get { return _isValidPairs; }
        }

        /// <summary>
        /// Temporary file to which source destination path pairs are written.
        /// </summary>
        public String TempFileName
        {
            get { return _tempFile; }
        }

        internal ArrayList getPaths()
        {
            return paths;
        }

        /// <summary>
        /// Add source path without destination path. 
        /// You cannot start a Fasp transfer unless pairs of source and destination path are provided.
        /// Use "-" as placeholder for destination path, if you are specifically going to provide the destination path to the source path. 
        /// </summary>
        /// <param name="filePath">
        /// Source path as a <see cref="String"/>
        /// </param>
        public void addPath(String filePath)
        {
            if (filePath != null && filePath.Trim().Length > 0)
            {
                paths.Add(new PathPair(filePath.Trim()));
                // One source without a destination turns the whole list into a source-only list,
                // even if pairs were added before.
                _isValidPairs = false;
            }
        }

        /// <summary>
        /// Add a source path with its destination path
        /// </summary>
        /// <param name="inSrc">
        /// Source path as a <see cref="String"/>
        /// </param>
        /// <param name="inDest">
        /// Destination path as a <see cref="String"/>
        /// </param>
        public void addPath(String inSrc, String inDest)
        {
            // A pair is ignored silently if either path is null.
            if (inSrc != null && inDest != null)
            {
                paths.Add(new PathPair(inSrc.Trim(), inDest.Trim()));
            }
        }

        internal void addPath(PathPair inPair)
        {
            if (inPair != null)
            {
                paths.Add(inPair);
            }
        }

        private void clear()
        {
            paths.Clear();
        }

        /// <summary>
        /// Always writes a new temp file, even when there are no paths, in which case it returns an
        /// empty string.
        /// </summary>
        internal String buildCommand()
        {
            createTempPairFile();
            String cmdStr = "";
            if (paths.Count > 0)
            {
                // Paired lists alternate source and destination lines; otherwise only sources are
                // written.
                if (_isValidPairs)
                {
                    cmdStr = "--file-pair-list=" + _tempFile;
                }
                else
                {
                    cmdStr = "--file-list=" + _tempFile;
                }
            }
            return cmdStr;
        }

        private void createTempPairFile()
        {
            // The GUID keeps concurrent sessions from sharing a list file; the file is never
            // deleted here.
            _tempFile = Path.GetTempPath() + "faspManagerFileList" + Guid.NewGuid().ToString() + ".tmp";
            StreamWriter writer = new StreamWriter(_tempFile);
            using (writer)
            {
                foreach (PathPair pair in paths)
                {
                    writer.WriteLine(pair.Source);
                    if (_isValidPairs)
                    {
                        writer.WriteLine(pair.Destination);
                    }
                }
                writer.Flush();
            }
        }
        public String getFirstPath()
        {
            String source = "";
            if (paths.Count > 0 && paths[0] != null)
            {
                source = ((PathPair)paths[0]).Source;
            }
            return source;
        }
    }
}
