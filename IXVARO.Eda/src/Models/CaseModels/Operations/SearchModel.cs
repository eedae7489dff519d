/*
 * Reads the list of non-searchable characters from the first index's settings file. It takes the
 * first index the case reports and opens index_a.ix in that index's folder. It then collects the
 * non-blank lines under the [Spaces] section, up to the next bracketed header, and turns them into
 * characters. An empty sequence comes back when the case has no index or the file does not exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.EdaData.Search;
using System.IO;
using System.Globalization;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    internal sealed class SearchModel : ISearchModel
    {
        #region Private Variables

        private readonly IEdaCase EdaCase;

        #endregion

        #region Constructor

        internal SearchModel( IEdaCase edaCase )
        {
            EdaCase = edaCase;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get a list of Fully Non-Searchable Character
        /// </summary>
        public IEnumerable<char> GetNonSearchableCharacters()
        {
            Index index = EdaCase.IndexModel.GetAllIndexes().FirstOrDefault();
            if ( index == null )
            {
                return new char[0];
            }

            var indexAIXFile = Path.Combine(index.Path, "index_a.ix");
            if ( File.Exists(indexAIXFile) == false )
            {
                return new char[0];
            }

            var lines = File.ReadAllLines(indexAIXFile);

            var allLines = new List<string>();
            bool doInsert = false;
            foreach ( var line in lines )
            {
                if ( doInsert )
                {
                    if ( line.Trim().StartsWith("[") && line.Trim().EndsWith("]") )
                        break;

                    if ( line.Trim().Length > 0 )
                        allLines.Add(line.Trim());
                }
                else
                {
                    if ( line.Trim() == "[Spaces]" )
                        doInsert = true;
                }
            }

            var noSearchable = new List<char>();

            // The section's lines are joined with no separator, so characters from separate lines
            // are scanned as one continuous string.
            var nonSpace = string.Join("", allLines);
            for ( int i = 0; i < nonSpace.Length; i++ )
            {
                char c = nonSpace[i];
                // A backslash starts a two-digit hex escape. For example, a backslash followed by
                // 2C parses to byte 44 and is added as the character ','. The loop index then
                // advances past both digits so they are not read again.
                if ( c == '\\' )
                {
                    var hex = nonSpace[i + 1].ToString() + nonSpace[i + 2].ToString();
                    var decAscii = byte.Parse(hex, NumberStyles.HexNumber);
                    var cAscii = Convert.ToChar(Convert.ToInt32(decAscii.ToString()));

                    noSearchable.Add(cAscii);
                    i += 2;
                }
                else if ( c == ' ' )
                {
                    // skip space
                }
                else
                {
                    noSearchable.Add(c);
                }
            }
            return noSearchable;
        }

        #endregion
    }
}
