using Newtonsoft.Json;
using Production.Imaging.Common.Serializers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Production.Imaging.Common.Results
{
    /// <summary>
    /// Collects the file names and page count of one production run; Add and IncrementPageCount may
    /// be called from several threads.
    /// </summary>
    public class ProducedResults:SerializerBase
    {
        /// <summary>
        /// Available file names after the end of the process
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public IList<string> FileList
        {
            get
            {
                // The lock covers only taking the Values view; that view stays tied to the sorted
                // list, so it reflects later adds and is not a snapshot.
                lock (_lock)
                    return _fileList.Values;
            }
            private set
            {
                lock (_lock)
                {
                    _fileList.Clear();
                    for (int i = 0; i < value.Count; i++)
                        _fileList.Add(i, value[i]);
                }
            }
        }

        /// <summary>
        /// Adds a file name to the file list, kept sorted by key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="fileName"></param>
        internal void Add(int key,string fileName)
        {
            // SortedList.Add throws ArgumentException on a key already present, so each key must
            // be used once per run.
            lock(_lock)
                _fileList.Add(key, fileName);
        }

        /// <summary>
        /// Total produced pages, for AllPage Target file types it's always returns 1 even though multiple TIFF files can be produced
        /// </summary>
        [JsonProperty]
        public int TotalPages
        {
            get { return _totalPages; }
            private set { _totalPages = value; }
        }

        private int _totalPages;

        /// <summary>
        /// Increments the page counter in multi thread environment 
        /// </summary>
        internal void IncrementPageCount()
        {
            // Interlocked keeps concurrent increments from being lost, which a plain ++ on the
            // field could do.
            Interlocked.Increment(ref _totalPages);
        }

        internal ProducedResults()
        {
           
        }

        
        /// <summary>
        /// Keyed by an int such as a page or sequence index, so FileList comes back in key order
        /// whatever order threads add in.
        /// </summary>
        SortedList<int, string> _fileList = new SortedList<int, string>();
        object _lock = new object();

    }
}
