/*
 * Describes one input document whose DocumentText is either the text itself or, when
 * ContainsFullText is false, a path to read it from. For path-based documents with no time stamp
 * given, TimeStamp looks up the file's last write time on first read and keeps it. A missing file
 * or any error leaves it null, and the lookup is tried again on the next read. Equality uses the
 * id, the text and the full-text flag, not the time stamp.
 */
using System;
using System.IO;

namespace ZalsaRen.Analytics.NearDuplicate
{
    public class DocumentInfo : IDocumentInfo
    {
        private readonly string _docId;
        private readonly string _docText;
        private readonly bool _containsFullText;
        private DateTime? _timeStamp;

        public string DocumentId { get { return _docId; } }

        public string DocumentText { get { return _docText; } }

        public bool ContainsFullText { get { return _containsFullText; } }

        public DateTime? TimeStamp
        {
            get
            {
                if (!ContainsFullText && !_timeStamp.HasValue)
                {
                    try
                    {
                        if (File.Exists(_docText))
                        {
                            _timeStamp = File.GetLastWriteTime(_docText);
                        }
                    }
                    catch (Exception)
                    {
                        // no need to handle, simply return null
                    }
                }
                
                return _timeStamp;
            }
        }

        public DocumentInfo(string docId, string docText, bool containsFullText, DateTime? timeStamp = null)
        {
            _docId           = docId;
            _docText         = docText;
            _containsFullText= containsFullText;
            _timeStamp       = timeStamp;
        }

        public bool Equals(DocumentInfo other)
        {
            if (DocumentId.Equals(other.DocumentId) && DocumentText.Equals(other.DocumentText))
            {
                return ContainsFullText.Equals(other.ContainsFullText);
            }

            return false;
        }

        public override Boolean Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Only exact DocumentInfo instances compare equal, so instances of derived types fail
            // this check.
            if (obj.GetType() != typeof(DocumentInfo))
            {
                return false;
            }

            return Equals((DocumentInfo)obj);
        }

        public override int GetHashCode()
        {
            // The hash combines id and text only, which stays consistent with Equals because equal
            // objects share both.
            return DocumentId.GetHashCode() ^ DocumentText.GetHashCode();
        }
    }
}
